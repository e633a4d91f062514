/*
 * A XAML markup value that is itself a command. Executing it locates a PDF help file and opens it
 * with the program registered for .pdf, optionally at a named destination. The file name and
 * folder come from a HelpReferenceAttribute on the entry assembly, or on Target's assembly when
 * the entry assembly has none. FileName fills in when no name is found. The registered program is
 * looked up once, when the class is first used.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using Solmevel.Presentation.Markup;

namespace Solmevel.Presentation.HelpManagement {
/// <summary>
/// Specifies destination in a pdf file
/// </summary>
public class HelpDestination : MarkupBase, ICommand {

/// <summary>
/// These are shell ASSOCSTR values; only EXECUTABLE is used here.
/// </summary>
private enum AssocStr {
COMMAND = 1,
EXECUTABLE = 2,
FRIENDLYDOCNAME = 3,
FRIENDLYAPPNAME = 4,
NOOPEN = 5,
SHELLNEWVALUE = 6,
DDECOMMAND = 7,
DDEIFEXEC = 8,
DDEAPPLICATION = 9,
DDETOPIC = 10,
INFOTIP = 11,
QUICKTIP = 12,
TILEINFO = 13,
CONTENTTYPE = 14,
DEFAULTICON = 15,
SHELLEXTENSION = 16,
DROPTARGET = 17,
DELEGATEEXECUTE = 18,
SUPPORTED_URI_PROTOCOLS = 19,
PROGID = 20,
APPID = 21,
APPPUBLISHER = 22,
APPICONREFERENCE = 23,
MAX = 24
}//AssocStr

///<summary>
///Flags used by AssocQueryString.
///</summary>
[Flags]
private enum AssociationFlag {
None = 0,
Init_NoRemapCLSID = 0x1,
Init_ByExeName = 0x2,
Open_ByExeName = 0x2,
Init_DefaultToStar = 0x4,
Init_DefaultToFolder = 0x8,
NoUserSettings = 0x10,
NoTruncate = 0x20,
Verify = 0x40,
RemapRunDll = 0x80,
NoFixUps = 0x100,
IgnoreBaseClass = 0x200
}//AssociationFlag

[DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
static extern UInt32 AssocQueryString(AssociationFlag flags, AssocStr str,
string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In, Out] ref UInt32 pcchOut);

/// <summary>
/// Calls twice. The first call, with no buffer, only writes the needed length into pcchOut. The
/// second fills a buffer of that size. A length below 1 means nothing is registered, so null is
/// returned.
/// </summary>
private static string FileExtentionInfo(AssocStr assocStr, string doctype) {
uint pcchOut = 0;
AssocQueryString(AssociationFlag.None, assocStr, doctype, null, null, ref pcchOut);
if (pcchOut < 1)
return null;
StringBuilder pszOut = new StringBuilder((int)pcchOut);
AssocQueryString(AssociationFlag.None, assocStr, doctype, null, pszOut, ref pcchOut);
return pszOut.ToString();
}//FileExtentionInfo

/// <summary>
/// Read once at type initialization; null or empty means no program is registered for .pdf.
/// </summary>
private static readonly string AcrobatPath =
FileExtentionInfo(AssocStr.EXECUTABLE, ".pdf");

/// <summary>
/// CanExecute always returns true, so there is no change to announce and the accessors are empty.
/// </summary>
event EventHandler ICommand.CanExecuteChanged { add { } remove { } }

/// <summary>
/// Gets or sets the destination.
/// </summary>
public string Destination { get; set; }

/// <summary>
/// Gets or sets the name of the file.
/// </summary>
public string FileName { get; set; }


/// <summary>
/// Gets or sets the missing acrobat message. if no message specified The default one will be used  i.e: Please Install Adobe Acrobat Reader
/// </summary>
public static string MissingAcrobatMessage { get; set; }

protected override object ProvideValueOverride() { return this; }
bool ICommand.CanExecute(object parameter) { return true; }

void ICommand.Execute(object parameter) {
Assembly ass = Assembly.GetEntryAssembly();
object[] atts = ass.GetCustomAttributes(typeof(HelpReferenceAttribute), false);
string fileName = null;
string filePath = null;
// Target's assembly is searched only when the entry assembly carries no attribute.
if (atts.Length == 0 && Target != null) {
ass = Target.GetType().Assembly;
atts = ass.GetCustomAttributes(typeof(HelpReferenceAttribute), false);
if (atts.Length != 0) {
fileName = ((HelpReferenceAttribute)atts[0]).PdfFileName;
filePath = ((HelpReferenceAttribute)atts[0]).PdfFileAddress;
}//if
} else if (atts.Length != 0) {
fileName = ((HelpReferenceAttribute)atts[0]).PdfFileName;
filePath = ((HelpReferenceAttribute)atts[0]).PdfFileAddress;
}//if

if (string.IsNullOrEmpty(fileName))
fileName = FileName;

if (string.IsNullOrEmpty(fileName))
throw new InvalidOperationException("No pdf file specified.");

// .pdf is appended unless the name already ends with it and is longer than four characters.
// "guide" becomes "guide.pdf", ".pdf" becomes ".pdf.pdf", and the case-sensitive check turns
// "Guide.PDF" into "Guide.PDF.pdf".
if (fileName.Length < 5 || fileName.Substring(fileName.Length - 4) != ".pdf") fileName += ".pdf";

string pdfPath = null;
if (!string.IsNullOrEmpty(filePath)) {
// A backslash is inserted only when the folder lacks a trailing one, so "Docs" and "a.pdf" give
// "Docs\a.pdf". Without a folder the bare name is used.
if (filePath.Substring(filePath.Length - 1) == "\\")
pdfPath = filePath + fileName;
else
pdfPath = filePath + @"\" + fileName;
}//if
else
pdfPath = fileName;

if (!string.IsNullOrEmpty(AcrobatPath)) {
try {
// The /A argument carries open parameters that hide the toolbar and, when Destination is set, name
// it as nameddest. Quote characters are removed from Destination so the quoted argument stays
// whole.
if (string.IsNullOrEmpty(Destination))
Process.Start(AcrobatPath, "/A \"toolbar=0\" \"" + pdfPath + "\"");
else
Process.Start(AcrobatPath, "/A \"toolbar=0&nameddest=" + Destination.Replace("\"", string.Empty) + "\" \"" + pdfPath + "\"");
}//try
catch (Exception e) {
// The default is stored into the static property, so it stays in place for later calls on every
// instance.
if (string.IsNullOrEmpty(MissingAcrobatMessage))
MissingAcrobatMessage = "Please Install Adobe Acrobat Reader";
MessageBox.Show(MissingAcrobatMessage + " '" + e.Message + "'");
}//catch
} else {
if (string.IsNullOrEmpty(MissingAcrobatMessage))
MissingAcrobatMessage = "Please Install Adobe Acrobat Reader";
MessageBox.Show(MissingAcrobatMessage);
}//else
}//Execute

}//HelpDestination
}//Solmevel.Presentation.HelpManagement
