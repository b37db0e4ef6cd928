/*
 * Gives the host fixed publisher details for the plug-in: postal address, country, email, fax,
 * organization, phone, update page and website, each as a constant string.
 */
using System.Collections.Generic;
using RMA.Rhino;

namespace SynolinMenu
{
    public class PlugInAttributes : MRhinoPlugInAttributes
    {
        public override string Address()
        {
            return "Via Esempio 1, 00000 Citta";
        }

        public override string Country()
        {
            return "Italy";
        }

        public override string Email()
        {
            return "support@render.example";
        }

        public override string Fax()
        {
            return "+39 0100000001";
        }

        public override string Organization()
        {
            return "IxteLio";
        }

        public override string Phone()
        {
            return "+39 0100000000";
        }

        /// <summary>
        /// The update entry and the website entry point at the same site.
        /// </summary>
        public override string UpdateURL()
        {
            return "http://render.example/download";
        }

        public override string Website()
        {
            return "http://render.example/";
        }
    }
}
