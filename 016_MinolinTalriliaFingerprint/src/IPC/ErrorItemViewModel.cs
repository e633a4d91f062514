/*
 * Plain holder pairing an error title with its description.
 */
using System;
using System.Windows;

namespace Minolin.Talrilia.Fingerprint.IPC
{
    public class ErrorItemViewModel
    {
        public String Title { get; set; }
        public String Description { get; set; }
    }
}
