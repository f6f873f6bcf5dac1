/*
 * Names the kinds of content a report can carry; IFrame is the only one.
 */
namespace Dalrotia.SavapiNET
{
    public enum ReportContentType
    {
        IFrame = 0
    }
}
