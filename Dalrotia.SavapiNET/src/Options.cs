using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Values are passed to the native engine as option identifiers, so each number must stay
    /// exactly as the engine defines it; renumbering or reordering members breaks every option
    /// call.
    /// </summary>
    internal enum Options
    {
        SAVAPI_OPTION_CWD = 1, //!< change dir to specific directory # char *
        SAVAPI_OPTION_CONF = 2, //!< use specific configuration file # char *
        /// <summary>
        /// The trailing "# type" note on each option gives the type of value the engine expects for
        /// it.
        /// </summary>
        SAVAPI_OPTION_ARCHIVE_SCAN = 3, //!< enable especially archive scan; required to scan inside zip, rar, ... archives # true or #false
        /// <summary>
        /// A value of 0 turns the size limit off rather than forbidding all extraction.
        /// </summary>
        SAVAPI_OPTION_ARCHIVE_MAX_SIZE = 4, //!< max extraction size of archives # unsigned long (0 to disable)
        SAVAPI_OPTION_ARCHIVE_MAX_REC = 5, //!< max recursion level [default 10] # char
        /// <summary>
        /// With the default of 250, an archive that expands to more than 250 times its packed size
        /// is treated as a possible archive bomb.
        /// </summary>
        SAVAPI_OPTION_ARCHIVE_MAX_RATIO = 6, //!< max extraction ratio to detect archive bombs [default 250] # unsigned int
        SAVAPI_OPTION_ARCHIVE_MAX_COUNT = 7, //!< max count of extracted files [default 10000] # unsigned int
        SAVAPI_OPTION_MAILBOX_SCAN = 8, //!< parse mails bodies (needed for real mails) # true or #false
        SAVAPI_OPTION_HEUR_MACRO = 9, //!< Heuristic macro detection with alert level (on = *default*; not supported in cloud mode) # true or #false
        SAVAPI_OPTION_HEUR_LEVEL = 10, //!< Heuristic detection level # char (SAVAPI_NORM_LEVEL*)
        SAVAPI_OPTION_SCAN_TEMP = 11, //!< scan a copy of the file instead of the local file # true or #false
        SAVAPI_OPTION_SCAN_TIMEOUT = 12, //!< timeout for scanning a file # char
        SAVAPI_OPTION_REPAIR = 13, //!< Enable deletion/cleaning of infected files # true or #false
        SAVAPI_OPTION_NOTIFY_REPAIR = 14, //!< send notifications about files which can be disinfected # true or #false
        SAVAPI_OPTION_NOTIFY_OFFICE = 15, //!< send notifications about files with Microsoft Office content # true or #false
        SAVAPI_OPTION_NOTIFY_OFFICE_MACRO = 16, //!< this causes an unwanted submission of the whole Office file when it contains
    																			  // a macro #true or #false. Obsolete, too, since mid of 2010.
        SAVAPI_OPTION_NOTIFY_ALERTURL = 17, //!< Send notifications about URL alerts # true or #false
    														                        // IMPORTANT: It's recommended to enable this, to get also malicious URLs into our cloud database
    														                        // as this alert is disabled by default
        SAVAPI_OPTION_DETECT_ADSPY = 18, //!< to detect adware/spyware # true or #false
        SAVAPI_OPTION_DETECT_APPL = 19, //!< to detect suspicious files # true or #false
        SAVAPI_OPTION_DETECT_BDC = 20, //!< to detect bad download content # true or #false
        SAVAPI_OPTION_DETECT_DIAL = 21, //!< to detect porn dialers # true or #false
        SAVAPI_OPTION_DETECT_GAME = 22, //!< to detect games # true or #false
        SAVAPI_OPTION_DETECT_HIDDENEXT = 23, //!< to detect files with hidden extensions # true or #false
        SAVAPI_OPTION_DETECT_JOKE = 24, //!< to detect joke programs # true or #false
        SAVAPI_OPTION_DETECT_PCK = 25, //!< to detect compressed executable files # true or #false
        SAVAPI_OPTION_DETECT_PHISH = 26, //!< to detect phishing # true or #false
        SAVAPI_OPTION_DETECT_SPR = 27, //!< to detect security privacy risks # true or #false
        SAVAPI_OPTION_IFRAMES_URL = 28, //!< enables the scanning of iframes # true or #false
        SAVAPI_OPTION_REPORT_ENCRYPTED_MIME = 29, //!< check for encrypted email, alert is not set (*default*) # true or #false
        /// <summary>
        /// Takes one of the scan mode constants, not a boolean.
        /// </summary>
        SAVAPI_OPTION_SCAN_MODE = 30, //!< scan mode (all or infected) # unsigned int (SAVAPI_SCANMODE_*)
        SAVAPI_OPTION_MIME_SCAN = 31, //!< submit the whole mime to SAIO #true or #false
        SAVAPI_OPTION_PGP_SCAN = 32, //!< parse pgp encrypted mails using square # true or #false
        SAVAPI_OPTION_SCAN_PROGRESS = 33, //!< report progress # true or #false
        SAVAPI_OPTION_DETECT_ADWARE = 34, //!< to detect adware # true or #false
        SAVAPI_OPTION_DETECT_PFS = 35, //!< to detect potentially unwanted applications # true or #false
        /// <summary>
        /// Reserved slots keep their numbers so that the options after them keep matching the
        /// engine.
        /// </summary>
        SAVAPI_OPTION_RESERVED1 = 36, //!< previously used for malware URLs
        SAVAPI_OPTION_RESERVED2 = 37, //!< previously used for URLs too

        /// <summary>
        /// Timeouts and rating levels from here on apply to the cloud connection only.
        /// </summary>
        SAVAPI_OPTION_APC_CONNECTION_TIMEOUT = 38, //!< apc connection timeout # unsigned int
        SAVAPI_OPTION_APC_SCAN_TIMEOUT = 39, //!< apc scan timeout # unsigned int
        SAVAPI_OPTION_APC_CHECK_RISK_RATING_LEVEL = 40, //!< apc check risk level # unsigned int  # SAVAPI_RATING_*
        SAVAPI_OPTION_APC_UPLOAD_RISK_RATING_LEVEL = 41, //!< apc upload risk level # unsigned int # SAVAPI_RATING_*

        SAVAPI_OPTION_NOTIFY_OFFICE_MACRO_AUTOSTART = 42, //!< sends notifications about files with potential malicious macro content
    																								   // that can execute requests on open or close of the file # true or #false

        // 10xx engine wide options
        SAVAPI_OPTION_PRODUCT = 1000, //!< return name of the used engine related product # true

        /// <summary>
        /// Turns on every selectable detection except the restricted ones, so it can change what
        /// several individual detect options report.
        /// </summary>
        SAVAPI_OPTION_DETECT_ALLTYPES = 1001, //!< enables ALL the available selectable detect event alerts execpt as a few which are restricted
    															                        // # &lt; Status code&gt; = SAVAPI_OPTION_DETECT_ALLTYPES, &lt; 0 | 1 &gt;

        SAVAPI_OPTION_SCAN_TIMEOUTS = 1002, //!< This option is used to set the connect, send, receive and recycle times for the Savapi instance scanner class
    														                        // # &lt; Status code &gt; = SAVAPI_OPTION_SCAN_TIMEOUTS,
    														                        // &lt; int connect_timeout &gt;,
    														                        // &lt; int send_timeout &gt;, &lt; int receive_timeout &gt;, &lt; int recycle_time &gt;

        // 20xx big engine specific options
        SAVAPI_OPTION_SAVAPI = 2000, //!< returns Savapi-Version # true
        /// <summary>
        /// The options from here to the end return strings or values instead of taking a switch;
        /// the "# true" note means true is passed only as a request.
        /// </summary>
        SAVAPI_OPTION_AVE_VERSION = 2001, //!< returns AVE-Version # true
        SAVAPI_OPTION_VDF_VERSION = 2002, //!< returns VDF-Version # true

        SAVAPI_OPTION_PID = 2003, //!< returns lk pid # true
        SAVAPI_OPTION_EXPIRE = 2004, //!< returns lk expiry date # true
        SAVAPI_OPTION_VDFSIGCOUNT = 2005, //!< returns current vdf's alert signature count # true
        SAVAPI_OPTION_SELECTABLE_DETECT = 2006, //!< returns bitfield of possible detects # true
        SAVAPI_OPTION_DESCR_ADSPY = 2007, //!< returns description string for ADSPY # true
        SAVAPI_OPTION_DESCR_APPL = 2008, //!< returns description string for APPL # true
        SAVAPI_OPTION_DESCR_BDC = 2009, //!< returns description string for BDC # true
        SAVAPI_OPTION_DESCR_DIAL = 2010, //!< returns description string for DIAL # true
        SAVAPI_OPTION_DESCR_GAME = 2011, //!< returns description string for GAME # true
        SAVAPI_OPTION_DESCR_HIDDENEXT = 2012, //!< returns description string for HIDDENEXT # true
        SAVAPI_OPTION_DESCR_JOKE = 2013, //!< returns description string for JOKE # true
        SAVAPI_OPTION_DESCR_PCK = 2014, //!< returns description string for PCK # true
        SAVAPI_OPTION_DESCR_PHISH = 2015, //!< returns description string for PHISH # true
        SAVAPI_OPTION_DESCR_SPR = 2016, //!< returns description string for SPR # true

        SAVAPI_OPTION_VDF_DATE = 2017, //!< retrieve the release date of the vdf as string # true

        SAVAPI_OPTION_MALWARE_NAMES_FILE = 2018, //!< retrieve the file which contains all malware names # true

        SAVAPI_OPTION_DESCR_ADWARE = 2019, //!< returns description string for ADWARE # true
        SAVAPI_OPTION_DESCR_PFS = 2020, //!< returns description string for PFS # true
    }
}
