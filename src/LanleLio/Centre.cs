using System;
using SQLite;

namespace LanleLio
{
    /// <summary>
    /// Represents a centre.
    /// </summary>
    [Table("Centre")]
    public class Centre
    {
        /// <summary>
        /// Gets or sets the UUID of the centre.
        /// </summary>
        [Indexed, PrimaryKey]
        public Guid CentreUUID { get; set; }

        /// <summary>
        /// Gets or sets the UUID of the institution.
        /// </summary>
        [Indexed]
        public Guid InstitutionUUID { get; set; }

        /// <summary>
        /// Gets or sets the name of the centre.
        /// </summary>
        public string CentreName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is the default centre.
        /// </summary>
        public bool DefaultCentre { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this centre is active.
        /// </summary>
        public bool Active { get; set; }
    }
}
