using System;
using System.Collections.Generic;
using SQLite;

namespace LanleLio
{
    /// <summary>
    /// Represents the information about an institution.
    /// </summary>
    [Table("InstitutionInfo")]
    public class InstitutionInfo
    {
        /// <summary>
        /// Gets or sets the UUID of the institution.
        /// </summary>
        [Indexed, PrimaryKey]
        public Guid InstitutionUUID { get; set; }

        /// <summary>
        /// Gets or sets the institution code.
        /// </summary>
        [Indexed]
        public string InstitutionCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the institution uses centres.
        /// </summary>
        public bool UsesCentres { get; set; }

        /// <summary>
        /// Gets or sets the name of the centre.
        /// </summary>
        /// <value>The name of the centre.</value>
        public string CentreLabelName { get; set; }

        /// <summary>
        /// Gets or sets the name of the centres.
        /// </summary>
        public string CentresLabelName { get; set; }

        /// <summary>
        /// Gets or sets the default centre UUID.
        /// </summary>
        /// <value>The default centre UUID.</value>
        public Guid DefaultCentreUUID { get; set; }

        /// <summary>
        /// Gets or sets the list of centres associated with the institution.
        /// </summary>
        [Ignore]
        public List<Centre> Centres { get; set; }
    }
}
