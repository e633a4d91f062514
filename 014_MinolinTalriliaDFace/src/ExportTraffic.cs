/*
 * Carries the date range accepted in the export dialog; a null end means that bound was left
 * unchecked.
 */
using Solmevel;
using Solmevel.Presentation;
using Minolin.Talrilia.DFace.IPC;
using System;
using System.Windows;

namespace Minolin.Talrilia.DFace
{
    public class ExportTraffic
    {
        public Nullable<DateTime> FromDate { get; set; } = null;

        public Nullable<DateTime> ToDate { get; set; } = null;
    }
}
