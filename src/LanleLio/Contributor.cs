using System;
using SQLite;

namespace LanleLio
{
    /// <summary>
    /// Class representing a survey contributor with various attributes like email, name, ID, etc.
    /// </summary>
    [Table("Contributor")]
    public class Contributor
    {
        /// <summary>
        /// Gets or sets the ID of the contributor.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the online contributor UUID as a string.
        /// </summary>
        [Indexed]
        public string OnlineContributorUUID
        {
            // Always returns the formatted text of the backing Guid and never null. An unset id
            // reads back as the text of Guid.Empty, not an empty string.
            get { return _onlineContributorGuid.ToString(); }
            // Guid.TryParse writes Guid.Empty to the field when parsing fails, so null, blank or
            // malformed input clears any previous id instead of leaving it unchanged.
            set { Guid.TryParse(value, out _onlineContributorGuid); }
        }

        // Private field to store the online contributor GUID
        Guid _onlineContributorGuid = Guid.Empty;

        /// <summary>
        /// Gets or sets the online contributor GUID.
        /// </summary>
        [Ignore]
        public Guid OnlineContributorGUID
        {
            // This view and OnlineContributorUUID share one field. Only the string form is a
            // column, so setting this changes what gets stored.
            get { return _onlineContributorGuid; }
            set { _onlineContributorGuid = value; }
        }

        /// <summary>
        /// Gets or sets the local contributor UUID as a string.
        /// </summary>
        [Indexed]
        public string LocalContributorUUID
        {
            get { return _localContributorGUID.ToString(); }
            // Same parse rule here: an unparsable value resets the local id to Guid.Empty.
            set { Guid.TryParse(value, out _localContributorGUID); }
        }

        // Private field to store the local contributor GUID
        Guid _localContributorGUID = Guid.Empty;

        /// <summary>
        /// Gets or sets the local contributor GUID.
        /// </summary>
        [Ignore]
        public Guid LocalContributorGUID
        {
            // Shares its field with LocalContributorUUID, which is the persisted column.
            get { return _localContributorGUID; }
            set { _localContributorGUID = value; }
        }

        /// <summary>
        /// Defaults to false, so photos stay disallowed until explicitly set.
        /// </summary>
        bool allowPhotos;

        /// <summary>
        /// Gets or sets whether the contributor allows photos.
        /// </summary>
        public bool AllowPhotos
        {
            get
            {
                return allowPhotos;
            }
            set
            {
                allowPhotos = value;
            }
        }


        bool allowRecording;
        /// <summary>
        /// Gets or sets whether the contributor allows recording.
        /// </summary>
        public bool AllowRecording
        {
            get
            {
                return allowRecording;
            }
            set
            {
                allowRecording = value;
            }
        }

        /// <summary>
        /// Starts empty rather than null. The setter does not guard against null.
        /// </summary>
        string contributorPin = "";
        /// <summary>
        /// Gets or sets the contributor's PIN.
        /// </summary>
        public string ContributorPin
        {
            get { return contributorPin; }
            set { contributorPin = value; }
        }

        /// <summary>
        /// Gets or sets the institution UUID as a string.
        /// </summary>
        [Indexed]
        public string InstitutionUUID
        {
            get
            { return _institutionGuid.ToString(); }
            set
            {
                // An unparsable institution value resets the Guid to Guid.Empty.
                Guid.TryParse(value, out _institutionGuid);
            }
        }

        Guid _institutionGuid = Guid.Empty;
        /// <summary>
        /// Gets or sets the institution GUID.
        /// </summary>
        [Ignore]
        public Guid InstitutionGUID
        {
            get { return _institutionGuid; }
            set { _institutionGuid = value; }
        }


        /// <summary>
        /// Gets or sets the contributor center UUID as a string.
        /// </summary>
        [Indexed]
        public string ContributorCentreUUID
        {
            get { return _contributorCenterGuid.ToString(); }
            // Unparsable input resets the centre Guid to Guid.Empty.
            set { Guid.TryParse(value, out _contributorCenterGuid); }
        }

        // Private field to store the contributor center GUID
        Guid _contributorCenterGuid = Guid.Empty;

        /// <summary>
        /// Gets or sets the contributor center GUID.
        /// </summary>
        [Ignore]
        public Guid ContributorCentreGuid
        {
            get { return _contributorCenterGuid; }
            set { _contributorCenterGuid = value; }
        }
        /// <summary>
        /// Gets or sets the user app token U as a string.
        /// </summary>
        [Indexed]
        public string UserAppTokenU
        {
            get { return _userAppTokenUGuid.ToString(); }
            // This column holds only Guid text. Any non-Guid value becomes Guid.Empty on
            // assignment.
            set { Guid.TryParse(value, out _userAppTokenUGuid); }
        }

        // Private field to store the user app token U GUID
        Guid _userAppTokenUGuid = Guid.Empty;

        /// <summary>
        /// Gets or sets the user app token U GUID.
        /// </summary>
        [Ignore]
        public Guid UserAppTokenUGUID
        {
            // Shares its field with UserAppTokenU, so setting either one changes the stored
            // column.
            get { return _userAppTokenUGuid; }
            set { _userAppTokenUGuid = value; }
        }

        /// <summary>
        /// Gets or sets the user app token P as a string.
        /// </summary>
        [Indexed]
        public string UserAppTokenP
        {
            get { return _userAppTokenPGuid.ToString(); }
            // Same rule as UserAppTokenU: non-Guid input is stored as Guid.Empty.
            set { Guid.TryParse(value, out _userAppTokenPGuid); }
        }

        // Private field to store the user app token P GUID
        Guid _userAppTokenPGuid = Guid.Empty;

        /// <summary>
        /// Gets or sets the user app token P GUID.
        /// </summary>
        [Ignore]
        public Guid UserAppTokenPGUID
        {
            get { return _userAppTokenPGuid; }
            set { _userAppTokenPGuid = value; }
        }

        /// <summary>
        /// Starts at 0. No lower or upper bound is enforced here.
        /// </summary>
        int authenticationCount;
        /// <summary>
        /// Gets or sets the authentication count.
        /// </summary>
        public int AuthenticationCount
        {
            get
            {
                return authenticationCount;
            }
            set
            {
                authenticationCount = value;
            }
        }

        /// <summary>
        /// These text fields default to empty strings, so fresh instances never return null, but an
        /// explicit null assignment is kept.
        /// </summary>
        string contributorSurveillanceUserId = "";
        /// <summary>
        /// Gets or sets the contributor surveillance user ID.
        /// </summary>
        public string ContributorSurveillanceUserId
        {
            get { return contributorSurveillanceUserId; }
            set { contributorSurveillanceUserId = value; }
        }

        string institutionCode = "";
        /// <summary>
        /// Gets or sets the institution code.
        /// </summary>
        public string InstitutionCode
        {
            get { return institutionCode; }
            set { institutionCode = value; }
        }


        string contributorName = "";
        /// <summary>
        /// Gets or sets the contributor name.
        /// </summary>
        public string ContributorName
        {
            get { return contributorName; }
            set { contributorName = value; }
        }

        string contributorHospital = "";
        /// <summary>
        /// Gets or sets the contributor hospital.
        /// </summary>
        public string ContributorHospital
        {
            get { return contributorHospital; }
            set { contributorHospital = value; }
        }

        string contributorProfession = "";
        /// <summary>
        /// Gets or sets the contributor profession.
        /// </summary>
        public string ContributorProfession
        {
            get { return contributorProfession; }
            set { contributorProfession = value; }
        }

        string contributorEmail = "";
        /// <summary>
        /// Gets or sets the contributor email.
        /// </summary>
        public string ContributorEmail
        {
            get { return contributorEmail; }
            set { contributorEmail = value; }
        }

        string contributorCountry = "";
        /// <summary>
        /// Gets or sets the contributor country.
        /// </summary>
        public string ContributorCountry
        {
            get { return contributorCountry; }
            set { contributorCountry = value; }
        }

        string facility = "";
        /// <summary>
        /// Gets or sets the facility.
        /// </summary>
        public string Facility
        {
            get { return facility; }
            set { facility = value; }
        }

        /// <summary>
        /// Gets or sets the terms agreed ID.
        /// </summary>
        public int TermsAgreedId { get; set; }

        /// <summary>
        /// Marked [Ignore], so the version is not persisted and is null on every instance loaded
        /// from the database.
        /// </summary>
        double? appVersion;

        /// <summary>
        /// Gets or sets the version of the app.
        /// </summary>
        /// <value>
        /// The version of the app.
        /// </value>
        [Ignore]
        public double? AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                appVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the date and time when the app count was last updated online.
        /// </summary>
        public DateTime AppCountLastUpdatedOnline { get; set; }

    }
}
