using SQLite;

namespace LanleLio
{
    /// <summary>
    /// Represents a document checklist with simple properties.
    /// </summary>
    [Table("DocumentCheckListSimple")]
    public class DocumentCheckListSimple
    {
        /// <summary>
        /// IDCODE is indexed but is not a primary key, so nothing here stops several rows from
        /// sharing one code.
        /// </summary>
        private string idCode = "";
        /// <summary>
        /// Gets or sets the ID code of the document checklist.
        /// </summary>
        [Indexed]
        public string IDCODE
        {
            get { return this.idCode; }
            set { this.idCode = value; }
        }

        /// <summary>
        /// Each language string starts empty, so a missing translation reads as an empty string
        /// rather than null unless null is assigned.
        /// </summary>
        private string documentCheckListEnglish = "";
        /// <summary>
        /// Gets or sets the English version of the document checklist.
        /// </summary>
        public string DocumentCheckListEnglish
        {
            get { return this.documentCheckListEnglish; }
            set { this.documentCheckListEnglish = value; }
        }

        private string documentCheckListSpanish = "";
        /// <summary>
        /// Gets or sets the Spanish version of the document checklist.
        /// </summary>
        public string DocumentCheckListSpanish
        {
            get { return this.documentCheckListSpanish; }
            set { this.documentCheckListSpanish = value; }
        }

        private string documentCheckListPortuguese = "";
        /// <summary>
        /// Gets or sets the Portuguese version of the document checklist.
        /// </summary>
        public string DocumentCheckListPortuguese
        {
            get { return this.documentCheckListPortuguese; }
            set { this.documentCheckListPortuguese = value; }
        }

        private string documentCheckListFrench = "";
        /// <summary>
        /// Gets or sets the French version of the document checklist.
        /// </summary>
        public string DocumentCheckListFrench
        {
            get { return this.documentCheckListFrench; }
            set { this.documentCheckListFrench = value; }
        }
    }
}
