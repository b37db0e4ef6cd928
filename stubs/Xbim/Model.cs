// Stand-in for the xBIM toolkit: the model, its instances and its units, over the plain STEP reader.
// The ".xBIM" database is a copy of the IFC text that Open reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PresentationAppearanceResource;
using Xbim.XbimExtensions;
using Xbim.XbimExtensions.Interfaces;

namespace Xbim.XbimExtensions
{
    public enum XbimDBAccess
    {
        Read,
        ReadWrite
    }
}

namespace Xbim.XbimExtensions.Interfaces
{
    public class XbimModelFactors
    {
        /// <summary>Model length units in one metre.</summary>
        public double OneMeter = 1;
    }
}

namespace Xbim.Ifc2x3.MeasureResource
{
    public struct IfcLabel
    {
        private readonly string value;
        public IfcLabel(string value) { this.value = value; }
        public static explicit operator string(IfcLabel label) { return label.value; }
    }
}

namespace Xbim.Ifc2x3.Kernel
{
    public class IfcProduct
    {
        public int EntityLabel;
        internal StepEntity Entity;
    }
}

namespace Xbim.Ifc2x3.PresentationAppearanceResource
{
    public class IfcSurfaceStyle
    {
        public int EntityLabel;
        public IfcLabel? Name;
    }
}

namespace Xbim.IO
{
    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    public class XbimInstanceCollection
    {
        internal readonly List<object> Items = new List<object>();

        public IEnumerable<T> OfType<T>()
        {
            return Items.OfType<T>();
        }
    }

    public class XbimModel : IDisposable
    {
        internal StepFile File;
        public XbimModelFactors ModelFactors { get; private set; }
        public XbimInstanceCollection Instances { get; private set; }

        public void CreateFrom(string importFrom, string xbimDbName, ReportProgressDelegate progDelegate, bool keepOpen, bool cacheEntities)
        {
            StepFile.Load(importFrom);
            System.IO.File.Copy(importFrom, xbimDbName, true);
            if (progDelegate != null)
                progDelegate(100, null);
        }

        public void Open(string fileName, XbimDBAccess accessMode)
        {
            File = StepFile.Load(fileName);
            ModelFactors = new XbimModelFactors();
            Instances = new XbimInstanceCollection();
            foreach (StepEntity e in File.Entities.Values.OrderBy(e => e.Label))
            {
                if (e.Type == "IFCSURFACESTYLE")
                {
                    IfcSurfaceStyle style = new IfcSurfaceStyle { EntityLabel = e.Label };
                    if (e.Args[0] is string)
                        style.Name = new IfcLabel((string)e.Args[0]);
                    Instances.Items.Add(style);
                }
                else if (e.Type == "IFCSIUNIT" && e.Args.Count > 2 && IsEnum(e.Args[1], "LENGTHUNIT"))
                {
                    ModelFactors.OneMeter = 1.0 / Prefix(e.Args[2] as StepEnum);
                }
                else if (IsProduct(e))
                {
                    Instances.Items.Add(new IfcProduct { EntityLabel = e.Label, Entity = e });
                }
            }
        }

        private static bool IsEnum(object value, string name)
        {
            return value is StepEnum && ((StepEnum)value).Value == name;
        }

        private static double Prefix(StepEnum prefix)
        {
            switch (prefix == null ? "" : prefix.Value)
            {
                case "KILO": return 1000;
                case "DECI": return 0.1;
                case "CENTI": return 0.01;
                case "MILLI": return 0.001;
                case "MICRO": return 1e-6;
                default: return 1;
            }
        }

        // An IfcProduct is the one kind of rooted entity that carries an object placement and a
        // product shape: attributes 6 and 7 of its IFC 2x3 layout.
        private bool IsProduct(StepEntity e)
        {
            if (e.Args.Count < 7 || !(e.Args[0] is string))
                return false;
            StepEntity placement = File.Get(e.Args[5]);
            return placement != null && placement.Type.EndsWith("PLACEMENT", StringComparison.Ordinal)
                && (e.Args[6] == null || (File.Get(e.Args[6]) != null && File.Get(e.Args[6]).Type == "IFCPRODUCTDEFINITIONSHAPE"));
        }

        public void Dispose()
        {
            File = null;
        }
    }
}
