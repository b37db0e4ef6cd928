namespace Weldatix.Open3D.Storage
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Descrive il formato del file generico.
    /// </summary>
    public class ObjectFormat
    {
        /// <summary>
        /// Descrizione del formato del file.
        /// </summary>
        public string desc;

        /// <summary>
        /// Estesioni disponibili per il formato.
        /// </summary>
        public string extensions;

        /// <summary>
        /// Array delle estensioni per il formato.
        /// </summary>
        private string[] formats;

        /// <summary>
        /// Informazioni aggiuntive.
        /// </summary>
        public object Tag;

        /// <summary>
        /// Array di estensioni per il formato.
        /// </summary>
        public string[] Formats
        {
            get
            {
                return formats;
            }
        }

        /// <summary>
        /// Costruttore dell'oggetto.
        /// </summary>
        public ObjectFormat()
        {
            desc = "";
            extensions = "";
            // Empty rather than null so callers can enumerate Formats without a null check.
            formats = new String[0];
        }

        /// <summary>
        /// Costruttore dell'oggetto.
        /// </summary>
        /// <param name="desc">Descrizione.</param>
        /// <param name="extensions">Estensioni supportate.</param>
        public ObjectFormat(string desc, string extensions)
        {
            this.desc = desc;
            this.extensions = extensions;

            // "Split" on ';' allows several extensions in one string, e.g. ".o3d;.bak" gives two
            // entries; a null extensions throws here.
            formats = extensions.Split(';');
        }

        /// <summary>
        /// Costruttore dell'oggetto.
        /// </summary>
        /// <param name="desc">Descrizione.</param>
        /// <param name="extensions">Estensioni supportate.</param>
        /// <param name="tag">Informazioni aggiuntive.</param>
        public ObjectFormat(string desc, string extensions, object tag)
        {
            this.desc = desc;
            this.extensions = extensions;

            formats = extensions.Split(';');

            Tag = tag;
        }

        /// <summary>
        /// Controlla se l'oggetto corrente è uguale all'oggetto passato.
        /// </summary>
        /// <param name="obj">Oggetto da confrontare.</param>
        /// <returns>True se l'oggetto corrente e quello passato rappresentano lo stesso formato. False in caso contrario.</returns>
        public override bool Equals(object obj)
        {
            // Equality compares only desc, so formats with the same description but different
            // extensions are equal.
            if (obj == this)
                return true;

            ObjectFormat fmt = obj as ObjectFormat;
            return fmt != null && fmt.desc == desc;
        }

        /// <summary>
        /// The hash comes from desc, the same field that Equals compares, so two equal
        /// formats have the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return desc == null ? 0 : desc.GetHashCode();
        }
    }
}
