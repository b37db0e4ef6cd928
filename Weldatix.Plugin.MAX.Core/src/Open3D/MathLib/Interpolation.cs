/*
 * Base class for functions estimated from known (x, f(x)) samples, with GetValue left to
 * subclasses. Samples are written to XML as an element named after the concrete type with a name
 * attribute, holding a Samples element with one Sample per pair and x and y attributes in
 * invariant culture. Load reads back the same shape. CreateFromConfig picks the subclass from the
 * current element's name and then calls Load, so the reader must sit on that element first.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Globalization;

/*
 * interpolated based on knows values
 */
namespace Weldatix.Open3D.MathLib
{
    public abstract class Interpolation
    {
        /// <summary>
        /// List of (x;f(x)) known values 
        /// </summary>
        public List<System.Collections.Generic.KeyValuePair<double, double>> KnownSamples
        {
            get { return knownSamples; }
        }


        public abstract double GetValue(double x);

        private string xmlName = "";
        
        //list of (x;f(x))
        protected List<System.Collections.Generic.KeyValuePair<double, double>> knownSamples = new List<System.Collections.Generic.KeyValuePair<double, double>>();

        /// <summary>
        /// Keeps a reference to the caller's list, not a copy, so later changes on either side are
        /// shared.
        /// </summary>
        public Interpolation(List<System.Collections.Generic.KeyValuePair<double, double>> knownSamples)
        {
            this.knownSamples = knownSamples;
        }

        public Interpolation()
        {
            knownSamples = new List<System.Collections.Generic.KeyValuePair<double, double>>();
        }

        /// <summary>
        /// Clears existing samples and adds each parsed pair through AddKnownSample, so an override
        /// of that method also runs during loading. The first ReadStartElement consumes the type
        /// element, whatever its name.
        /// </summary>
        public virtual void Load(XmlReader reader)
        {
            reader.ReadStartElement(); 

            reader.ReadStartElement("Samples");
            knownSamples.Clear();
            while (reader.Name == "Sample")
            {
                // A missing x or y attribute makes GetAttribute return null, and double.Parse then
                // throws.
                double x = double.Parse(reader.GetAttribute("x"), System.Globalization.CultureInfo.InvariantCulture);
                double y = double.Parse(reader.GetAttribute("y"), System.Globalization.CultureInfo.InvariantCulture);

            // Moves past the Sample element; the loop stops at the first node with another name,
            // normally the closing Samples tag.
            reader.Read();

                this.AddKnownSample(x, y);
            }  
            reader.ReadEndElement();

            reader.ReadEndElement();
        }

        public virtual void Save(XmlWriter writer, string name)
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteAttributeString("name", name);

            writer.WriteStartElement("Samples");

            foreach (System.Collections.Generic.KeyValuePair<double, double> lKeyPointSample in knownSamples)
            {
                writer.WriteStartElement("Sample");
                writer.WriteAttributeString("x", lKeyPointSample.Key.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("y", lKeyPointSample.Value.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public virtual void AddKnownSample(double x, double y)
        {
            knownSamples.Add(new KeyValuePair<double, double>(x, y));
        }

        public float GetValueF(double x)
        {
            return (float)GetValue(x);
        }

        
        /// <summary>
        /// Only the element name "LinearInterpolation" is recognized; any other name throws before
        /// anything is read.
        /// </summary>
        public static Interpolation CreateFromConfig(XmlReader reader)
        {
            Interpolation inter;
            switch (reader.Name)
            {
                case "LinearInterpolation":
                    inter = new LinearInterpolation();
                    break;
                default:
                    throw new Exception("Unknow interpolation mode: " + reader.Name);
            }

            inter.Load(reader);

            return inter;
        }
 
   }
}
