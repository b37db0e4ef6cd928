// Stand-in for Autodesk.Max (the 3ds Max host's .NET API): the bases of plug-in classes. A ClassDesc2
// describes a class the host can create (registered with IInterface.AddClass); SceneExport is a
// File > Export format; UtilityObj a utility panel.
using System;

namespace Autodesk.Max.Plugins
{
    public abstract class ClassDesc2
    {
        public abstract string Category { get; }
        public abstract IClass_ID ClassID { get; }
        public abstract string ClassName { get; }
        public abstract object Create(bool loading);
        public abstract bool IsPublic { get; }
        public abstract SClass_ID SuperClassID { get; }
    }

    public abstract class SceneExport
    {
        public abstract string AuthorName { get; }
        public abstract string CopyrightMessage { get; }
        public abstract int ExtCount { get; }
        public abstract string LongDesc { get; }
        public abstract string ShortDesc { get; }
        public abstract uint Version { get; }
        public abstract int DoExport(string name, IExpInterface ei, IInterface i, bool suppressPrompts, uint options);
        public abstract string Ext(int n);
        public abstract string OtherMessage1();
        public abstract string OtherMessage2();
        public abstract void ShowAbout(IntPtr hWnd);
        public abstract bool SupportsOptions(int ext, uint options);
    }

    public abstract class UtilityObj
    {
        public abstract void BeginEditParams(IInterface ip, IIUtil iu);
        public abstract void EndEditParams(IInterface ip, IIUtil iu);
    }
}
