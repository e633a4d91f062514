/*
 * Assembly-level attribute, allowed once per assembly, that stores a PDF file name and a PDF file
 * address as read-only strings set by its constructor.
 */
using System;

namespace Solmevel.Presentation.HelpManagement
{
    [System.AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class HelpReferenceAttribute : Attribute
    {
        public HelpReferenceAttribute(string pdfFileName, string pdfFileAddress)
        {
            PdfFileName = pdfFileName;
            PdfFileAddress = pdfFileAddress;
        }

        public string PdfFileName { get; }
        public string PdfFileAddress { get; }
    }
}
