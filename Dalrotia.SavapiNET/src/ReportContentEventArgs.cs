using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class ReportContentEventArgs : EventArgs
    {
        public ReportContentData ReportContentData;
        /// <summary>
        /// The URL of the IFrame, read while the callback runs since the native string dies with it.
        /// </summary>
        public string IFrameUrl;

        internal ReportContentEventArgs(CallbackData data)
        {
            ReportContentData = (ReportContentData)Marshal.PtrToStructure(data.Data.ReportContent, typeof(ReportContentData));
            if (ReportContentData.Type == ReportContentType.IFrame)
            {
                IFrameUrl = Marshal.PtrToStringUni(ReportContentData.Data.IFrameUrl);
            }
        }
    }
}
