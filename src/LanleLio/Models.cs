/*
 * Declares the data shapes the app moves between its local SQLite store and a JSON web API: table
 * rows mapped by SQLite-net attributes, upload requests, and response objects. [Ignore] keeps a
 * member out of the table and [JsonIgnore] keeps it out of the JSON, so one class such as Cases
 * can be both a stored row and a nested upload payload, with different field names in each.
 * Identifiers are held in private Guid fields and exposed twice, as a string for storage and as a
 * Guid for code. Dates are exposed as a DateTime for storage and as a fixed-format string for
 * JSON. A case upload nests Cases, their ObservationLog entries and photo requests, and the
 * response types mirror that nesting with CaseDTO, ObservationDTO and PhotosStoredDTO, each
 * carrying expected and confirmed counts.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;
using Android.Text;
using Newtonsoft.Json;

namespace LanleLio
{
	public class Models
	{
		public Models()
		{
		}
	}

	/// <summary>
	/// Gathers one list per reference type (codes, images, translations, associated codes,
	/// description links, checklist items) into a single object so they can be carried together;
	/// each list stays null until assigned.
	/// </summary>
	public class ICDJSONStorage
	{
		public List<ICDCodes> ICDCodeList { get; set; }
		public List<ICDImage> ICDImageList { get; set; }
		public List<DescriptionTranslation> DescriptionTranslations { get; set; }
		public List<ICDAssociatedCode> ICDAssociatedCodeList { get; set; }
		public List<ICDDescriptionLinkToCode> ICDDescriptionLinkToCodeList { get; set; }
		public List<DocumentCheckListSimple> DocumentCheckListSimple { get; set; }
	}

	/// <summary>
	/// Light reference to an observation photo: it ties a file name to the observation by both its
	/// UUID string and its local row id, plus a Saved flag, and carries no image bytes, unlike
	/// ObservationImageData.
	/// </summary>
	public class ObservationImageMeta
	{
		public string ObservationLogUUID { get; set; }
		public int ObservationLogId { get; set; }
		public string FileName { get; set; }
		public bool Saved { get; set; }
	}

	/// <summary>
	/// Name and image resource default to empty strings, while BodyPart stays null until set.
	/// </summary>
	public class AnatomyFeature
	{
		private string name = "";
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string bpImageResource = "";
		public string BodyPartImageResource
		{
			get { return bpImageResource; }
			set { bpImageResource = value; }
		}

		private BodyPart bp;
		public BodyPart BodyPart
		{
			get { return bp; }
			set { bp = value; }
		}
	}

	/// <summary>
	/// Width and Height start at 30 and have no public setters, so only the constructor that takes
	/// just an ICDImage and the maxima changes them; every other constructor records the maxima but
	/// keeps the 30 by 30 size.
	/// </summary>
	public class PathwayImage : IImage
	{
		private string idCode = "";
		public string IdCode { get { return idCode; } set { idCode = value; } }

		private int anatomyId = default(int);
		public int AnatomyId { get { return anatomyId; } set { anatomyId = value; } }

		private string icdCode = "";
		public string ICDCode { get { return icdCode; } set { icdCode = value; } }

		private ICDImage iCDImage;
		public ICDImage ICDImagePathway { get { return iCDImage; } set { iCDImage = value; } }
		private double width = 30.0;
		private double height = 30.0;
		private string name = "";
		private double maxWidth = 100;
		private double maxHeight = 100;
		/// <summary>
		/// Resource name reported by ImageResource until a caller assigns another.
		/// </summary>
		private string imageResource = "placeholder.png";

		/// <summary>
		/// Set only by the constructor that takes a Context; the other constructors leave it null.
		/// </summary>
		private Android.Content.Context context;

		public PathwayImage()
		{

		}
		/// <summary>
		/// Example: maxWidth 200 and maxHeight 150 give Width 200 and Height 150, while Name and
		/// ICDCode stay empty strings.
		/// </summary>
		public PathwayImage(ICDImage iCDImage, double maxWidth, double maxHeight)
		{
			this.maxWidth = maxWidth;
			this.maxHeight = maxHeight;
			this.iCDImage = iCDImage;
			this.width = this.maxWidth;
			this.height = this.maxHeight;
		}
		/// <summary>
		/// Width and Height stay at 30 here even when larger maxima are passed; ICDImagePathway,
		/// Name and ICDCode come from the arguments.
		/// </summary>
		public PathwayImage(ICDImage iCDImage, string name, string icdCode, double maxWidth, double maxHeight)
		{
			this.name = name;
			this.maxWidth = maxWidth;
			this.maxHeight = maxHeight;
			this.icdCode = icdCode;
			this.iCDImage = iCDImage;
		}

		/// <summary>
		/// Same as the previous overload but takes an Android context instead of an ICDImage, so
		/// ICDImagePathway stays null.
		/// </summary>
		public PathwayImage(Android.Content.Context context, string name, string icdCode, double maxWidth, double maxHeight)
		{
			this.name = name;
			this.maxWidth = maxWidth;
			this.maxHeight = maxHeight;
			this.icdCode = icdCode;
			this.context = context;
		}

		public string ImageResource
		{
			get { return imageResource; }
			set { imageResource = value; }
		}

		public double Width
		{
			get { return width; }

		}

		public double Height
		{
			get { return height; }
		}

		public string Name
		{
			get { return name; }
		}
	}

	/// <summary>
	/// The counts, flag and version are nullable, so they remain null unless the caller sets them,
	/// independently of the CaseLogs array.
	/// </summary>
	public class CaseLogRequest
	{
		public Cases[] CaseLogs { get; set; }
		public int? ExpectedCases { get; set; }
		public int? ExpectedObservationLogs { get; set; }
		public int? ExpectedPhotos { get; set; }
		public bool? DontFailOnPhotoFail { get; set; }
		public double? AppVersion { get; set; }
	}

	public class ObservationPhotoRequest
	{
		/// <summary>
		/// JsonIgnore leaves ObservationId and ObservationUUID out of the serialized request, so
		/// the payload names its observation only through the online case and observation UUIDs.
		/// </summary>
		[JsonIgnore]
		public int ObservationId { get; set; }
		[JsonIgnore]
		public Guid ObservationUUID { get; set; }
		public Guid OnlineCaseUUID { get; set; }
		public Guid OnlineObservationUUID { get; set; }

		public int UploadedId { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// The photo or video bytes travel as base64 text, with Video and MimeType describing the
		/// content.
		/// </summary>
		public string ImageB64 { get; set; }
		public bool Video { get; set; }
		public string MimeType { get; set; }
	}

	// REQUEST RESPONSE CLASSES

	// Response for API case log upload
	public class CaseLogResponse
	{
		public CaseDTO[] CaseLogs { get; set; }
		public bool IsSuccess { get; set; }
		public string ErrorMessage { get; set; }
	}

	// Response for API case when a case log is successfully uploaded
	public class CaseDTO
	{
		/// <summary>
		/// Uses the JSON name UploadCaseUUID, the same name that Cases.CaseUUID is written under in
		/// a request.
		/// </summary>
		public Guid UploadCaseUUID { get; set; }
		public string CaseReference { get; set; }
		public Guid OnlineCaseUUID { get; set; }
		/// <summary>
		/// The expected/confirmed pair repeats at observation level in ObservationDTO, and
		/// PhotosStoredDTO carries a per-photo ConfirmedSaved flag.
		/// </summary>
		public int ExpectedObservationsForCase { get; set; }
		public int ConfirmedObservationsForCase { get; set; }

		public ObservationDTO[] ObservationResponses { get; set; }
	}

	// Response for API when an observation log is uploaded
	public class ObservationDTO
	{
		public Guid OnlineObservationUUID { get; set; }
		/// <summary>
		/// UploadObservationUUID is also the JSON name of ObservationLog.ObservationLogUUID.
		/// </summary>
		public Guid UploadObservationUUID { get; set; }

		public int ExpectedPhotosForObservation { get; set; }
		public int ConfirmedPhotosForObservation { get; set; }

		public PhotosStoredDTO[] Photos { get; set; }
	}

	// Response for API when an observation photo is uploaded
	public class PhotosStoredDTO
	{
		/// <summary>
		/// ID is an int while OnlinePhotoId is a long, the same type as
		/// ObservationImageData.OnlinePhotoId.
		/// </summary>
		public int ID { get; set; }
		public string PhotoName { get; set; }
		public bool ConfirmedSaved { get; set; }
		public long OnlinePhotoId { get; set; }
	}


	public class ContributorUUIDName
	{
		public string ContributorName { get; set; }
		public Guid ContributorUUID { get; set; }
	}

	public class AssociatedCodeTableCellModel
	{
		public ICDCodes ICDCode { get; set; }
		public ICDCodes[] SubICDCodes { get; set; }
	}

	/// <summary>
	/// Carries the same institution and centre-label settings as CentreActiveResponse, plus the
	/// Centres list.
	/// </summary>
	public class CentresResponse
	{
		public Guid InstitutionUUID { get; set; }
		public bool UsesCentres { get; set; }
		public string CentreLabelName { get; set; }
		public string CentresLabelName { get; set; }
		public Guid DefaultCentreUUID { get; set; }
		public List<Centre> Centres { get; set; }
		public bool IsSuccess { get; set; }
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// Same fields as CentresResponse without the Centres list.
	/// </summary>
	public class CentreActiveResponse
	{
		public Guid InstitutionUUID { get; set; }
		public bool UsesCentres { get; set; }
		public string CentreLabelName { get; set; }
		public string CentresLabelName { get; set; }
		public Guid DefaultCentreUUID { get; set; }
		public bool IsSuccess { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class AppUsageTrackingRequest
	{
		public int AuthenticationCount { get; set; }
		public string ContributorPin { get; set; }
		public double AppVersion { get; set; }
		public string ContributorCountry { get; set; }
	}

	/// <summary>
	/// The list starts empty rather than null, so entries can be added straight away.
	/// </summary>
	public class AppUsageTrackingMulitpleRequest
	{
		public string InstitutionCode { get; set; }
		public List<AppUsageTracking> AppUsageTracking { get; set; } = new List<AppUsageTracking>();
	}

	/// <summary>
	/// Same fields as AppUsageTrackingRequest, plus online and local contributor UUIDs, both kept
	/// as strings.
	/// </summary>
	public class AppUsageTracking
	{
		public string OnlineContributorUUID { get; set; }
		public string LocalContributorUUID { get; set; }
		public int AuthenticationCount { get; set; }
		public string ContributorPin { get; set; }
		public double AppVersion { get; set; }
		public string ContributorCountry { get; set; }
	}

	public class AppUsageTrackingMultipleResponse
	{
		public string ErrorMessage { get; set; }
		public bool IsSuccess { get; set; }
		/// <summary>
		/// Starts as an empty list, so it is not null even if nothing fills it.
		/// </summary>
		public List<AppUsageTrackingResult> AppUsageTrackingResults { get; set; } = new List<AppUsageTrackingResult>();
	}

	public class AppUsageTrackingResult
	{
		public string OnlineContributorUUID { get; set; }
		public bool Updated { get; set; }
	}

	public class ApiErrorMessage
	{
		public string Message { get; set; }
	}

	public class Facility
	{
		public string ResearchPartner { get; set; }
		public string DeliveryFacility { get; set; }
	}

	/// <summary>
	/// AppVersion is a string in this table, whereas the request types carry it as a double.
	/// </summary>
	[Table("AppInfo")]
	public class AppInfo
	{
		[PrimaryKey]
		public int Id { get; set; }
		public int DbVersion { get; set; }
		public string AppVersion { get; set; }
		public bool DownloadPrompted { get; set; }
	}

	/// <summary>
	/// Holds the raw image bytes in Content alongside MIME type, caption and sort order; IDCode and
	/// ICDCode match the columns of the same names in ICDCodes.
	/// </summary>
	[Table("ICDImage")]
	public class ICDImage
	{
		[PrimaryKey]
		public int ICDImageId { get; set; }
		public string IDCode { get; set; }
		public string ICDCode { get; set; }
		public string ICDImageName { get; set; }
		public int AnatomyId { get; set; }
		public string MimeType { get; set; }
		public byte[] Content { get; set; }
		public string OriginalFile { get; set; }
		public string OutFile { get; set; }
		public bool MainImage { get; set; }
		public string Reference { get; set; }
		public string Caption { get; set; }
		public int SortOrder { get; set; }
	}

	[Table("ICDCodes")]
	public class ICDCodes
	{
		/// <summary>
		/// IDCode, not ICDCode, is the primary key, so the table itself lets several rows share one
		/// ICDCode.
		/// </summary>
		[PrimaryKey]
		public string IDCode { get; set; }
		public string ICDCode { get; set; }
		public string TitleText { get; set; }
		public string Description { get; set; }
		public int AnatomyId { get; set; }
		public string AnatomyName { get; set; }
		public bool MainDescriber { get; set; }
		public bool DoNotRecord { get; set; }
		public int SO { get; set; }
		public bool IncludedInQRH { get; set; }
		public string UrlDisplayText { get; set; }
		public string UrlLinkText { get; set; }
		/// <summary>
		/// Filled in memory only: excluded from both the table and JSON output.
		/// </summary>
		[Ignore]
		[JsonIgnore]
		public ICDImage[] AssociatedICDImages { get; set; }
	}

	/// <summary>
	/// Has no primary key; each row links one code to one associated code and its title, with the
	/// three indexed columns supporting lookups from either side.
	/// </summary>
	[Table("ICDAssociatedCode")]
	public class ICDAssociatedCode
	{
		[Indexed]
		public string IDCode { get; set; }
		[Indexed]
		public string ICDCode { get; set; }
		[Indexed]
		public string AssociatedIdCode { get; set; }
		public string AssociatedICDCode { get; set; }
		public string AssociatedTitleText { get; set; }
	}

	/// <summary>
	/// Same shape as ICDAssociatedCode, plus a LinkKeyword for each link; no primary key.
	/// </summary>
	[Table("ICDDescriptionLinkToCode")]
	public class ICDDescriptionLinkToCode
	{
		[Indexed]
		public string IDCode { get; set; }
		[Indexed]
		public string ICDCode { get; set; }
		[Indexed]
		public string LinkIdCode { get; set; }
		public string LinkICDCode { get; set; }
		public string LinkTitleText { get; set; }
		public string LinkKeyword { get; set; }
	}

	/// <summary>
	/// No primary key; a row is identified only by its phrase and LanguageId, all three columns
	/// indexed.
	/// </summary>
	[Table("TranslationTable")]
	public class TranslationTable
	{
		[Indexed]
		public string EnglishPhrase { get; set; }
		[Indexed]
		public int LanguageId { get; set; }
		[Indexed]
		public string TranslatedPhrase { get; set; }
	}

	/// <summary>
	/// No primary key; a row is identified by IdCode together with LanguageId.
	/// </summary>
	[Table("DescriptionTranslation")]
	public class DescriptionTranslation
	{
		[Indexed]
		public string IdCode { get; set; }
		[Indexed]
		public int LanguageId { get; set; }
		public string TermTranslated { get; set; }
		public string DescriptionTranslated { get; set; }
	}

	[Table("ValidCodes")]
	public class ValidCodes
	{
		/// <summary>
		/// Code is both primary key and indexed, with per-code AllowPhotos and Sandbox flags.
		/// </summary>
		[Indexed]
		[PrimaryKey]
		public string Code { get; set; }
		public bool AllowPhotos { get; set; }
		public bool Sandbox { get; set; }
	}

	[Table("Cases")]
	public class Cases
	{
		/// <summary>
		/// Local auto-increment row id; it has no JsonIgnore, so it is also written into the case
		/// JSON.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		/// <summary>
		/// String view of _caseGuid, stored in the table and sent as UploadCaseUUID. The setter
		/// goes through Guid.TryParse, which yields Guid.Empty on failure, so assigning null or
		/// non-GUID text resets the id to Guid.Empty instead of throwing. The getter returns the
		/// hyphenated form.
		/// </summary>
		[Indexed]
		[JsonProperty(PropertyName = "UploadCaseUUID")]
		public string CaseUUID { get { return this._caseGuid.ToString(); } set { Guid.TryParse(value, out this._caseGuid); } }
		Guid _caseGuid = Guid.Empty;
		/// <summary>
		/// Guid view of the same backing field, so CaseGUID and CaseUUID always agree; kept out of
		/// table and JSON so the id is stored and sent only once.
		/// </summary>
		[Ignore][JsonIgnore]
		public Guid CaseGUID { get { return this._caseGuid; } set { this._caseGuid = value; } }
		/// <summary>
		/// Same string-over-Guid pattern as CaseUUID, repeated for the contributor and centre ids
		/// below; none of them can hold text that is not a GUID.
		/// </summary>
		public string OnlineCaseUUID { get { return this._onlineCaseGuid.ToString(); } set { Guid.TryParse(value, out this._onlineCaseGuid); } }
		Guid _onlineCaseGuid = Guid.Empty;
		[Ignore]
		[JsonIgnore]
		public Guid OnlineCaseGUID { get { return this._onlineCaseGuid; } set { this._onlineCaseGuid = value; } }
		public string OnlineContributorUUID { get { return this.onlineContributorGuid.ToString(); } set { Guid.TryParse(value, out this.onlineContributorGuid); } }
		Guid onlineContributorGuid = Guid.Empty;
		[Ignore]
		[JsonIgnore]
		public Guid OnlineContributorGuid { get { return this.onlineContributorGuid; } set { this.onlineContributorGuid = value; } }
		public string LocalContributorUUID { get { return this.localContributorGuid.ToString(); } set { Guid.TryParse(value, out this.localContributorGuid); } }
		Guid localContributorGuid = Guid.Empty;
		[Ignore]
		[JsonIgnore]
		public Guid LocalContributorGuid { get { return this.localContributorGuid; } set { this.localContributorGuid = value; } }
		[Indexed]
		public string ContributorCentreUUID { get { return this._contributorCenterGuid.ToString(); } set { Guid.TryParse(value, out this._contributorCenterGuid); } }
		Guid _contributorCenterGuid = Guid.Empty;
		/// <summary>
		/// Unlike the other Guid views this one is serialized, as CentreUUID. ContributorCentreUUID
		/// above has no JsonIgnore, so the centre id appears in case JSON under both names.
		/// </summary>
		[Ignore]
		[JsonProperty("CentreUUID")]
		public Guid ContributorCentreGuid { get { return this._contributorCenterGuid; } set { this._contributorCenterGuid = value; } }
		public string Facility { get; set; }
		public string FacilityOther { get; set; }
		/// <summary>
		/// Defaults to an empty string so a new case meets the NotNull column constraint.
		/// </summary>
		string casereference = "";
		[Indexed][NotNull]
		public string CaseReference { get { return casereference; } set { casereference = value; } }
		public int AgeInDays { get; set; }
		/// <summary>
		/// Stays at DateTime.MinValue until assigned, which is below the 1979 cutoff that
		/// CaseDateString checks.
		/// </summary>
		DateTime caseDate;
		[JsonIgnore]
		public DateTime CaseDate { get { return this.caseDate; } set { this.caseDate = value; } }
		[Ignore]
		[JsonProperty(PropertyName = "CaseDate")]
		public string CaseDateString
		{
			get { return this.caseDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				String sCaseDate = value;
				DateTime dCaseDate = new DateTime();
				var dateTimeProvider = System.Globalization.CultureInfo.InvariantCulture;
				// TryParseExact accepts only that exact pattern; a malformed string gives
				// MinValue, which fails the next test and leaves the date unchanged.
				DateTime.TryParseExact(sCaseDate, "yyyy-MM-dd HH:mm:ss", dateTimeProvider, System.Globalization.DateTimeStyles.None, out dCaseDate);
				// Set-once rule: the parsed value is taken only while the current date is still
				// before the cutoff. A new case (MinValue) takes the first valid string, and any
				// later string is ignored, even a valid one.
				if (dCaseDate > new DateTime(1979, 1, 1) && this.caseDate < new DateTime(1979, 1, 1))
				{
					this.caseDate = dCaseDate;
				}
			}
		}
		public string BirthType { get; set; }
		public string TermType { get; set; }

		/// <summary>
		/// UI state only; [Ignore] keeps it out of the table, but with no JsonIgnore it still
		/// appears in the upload JSON, as do InitialCaseRecording and ExpectedObservationsForCase.
		/// </summary>
		[Ignore]
		public bool Selected { get; set; }
		/// <summary>
		/// Starts as an empty list, so ObservationLogs is non-null on a new case unless null is
		/// assigned.
		/// </summary>
		private List<ObservationLog> observationLogs = new List<ObservationLog>();

		[Ignore]
		[JsonIgnore]
		public int NavigationBackStackId { get; set; }
		/// <summary>
		/// Observations travel nested in the case JSON under Observations but are not stored in the
		/// Cases table; ObservationLog rows have their own CaseUUID column.
		/// </summary>
		[Ignore]
		[JsonProperty(PropertyName = "Observations")]
		public List<ObservationLog> ObservationLogs { get { return this.observationLogs; } set { this.observationLogs = value; } }
		private bool initialCaseRecording;
		[Ignore]
		public bool InitialCaseRecording { get { return this.initialCaseRecording; } set { this.initialCaseRecording = value; } }
		[Ignore]
		public int ExpectedObservationsForCase { get; set; }

		/// <summary>
		/// Gives every free-text field an empty string and each child list an empty list, so a
		/// fresh case serializes with blanks rather than nulls and the lists can be appended to at
		/// once; nullable dates and measurements stay null.
		/// </summary>
		public Cases()
		{
			this.Ubomi = false;
			this.BirthType = "";
			this.TermType = "";
			this.MaternalId = "";
			this.Ethnicity = "";
			this.EthnicityOther = "";
			this.PreviousPregnancies_Live = "";
			this.PreviousPregnancies_Miscarriage = "";
			this.PreviousPregnancies_StillBirth = "";
			this.PreviousPregnancies_FetalAnomalyTop = "";
			this.PreviousPregnancies_OtherTOP = "";
			this.HistoryOfGeneticCondition = "";
			this.HistoryOfGeneticConditionDetails = "";
			this.CurrentPregnancy = "";
			this.OutcomeOfBirth = "";
			this.Gender = "";
			this.GestationalAge = "";
			this.BirthWeightRange = "";
			this.BANCVisits = "";
			this.Discharged = "";
			this.Deceased = "";
			this.DeceasedDetails = "";
			this.InvestigationsPrenatalOther = "";
			this.InvestigationsPostnatalOther = "";
			this.AdditionalNotes = "";
			this.Referral = "";
			this.Referrals = new List<Referral>();
			this.CounsellingGivenBy = new List<CounsellingGiven>();
			this.InvestigationsPrenatals = new List<InvestigationsPrenatal>();
			this.InvestigationsPostnatals = new List<InvestigationsPostnatal>();
		}

		public bool Ubomi { get; set; }
		public string MaternalId { get; set; }
		public DateTime? MaternalDOB { get; set; }
		public string Ethnicity { get; set; }
		public string EthnicityOther { get; set; }
		public string PreviousPregnancies_Live { get; set; }
		public string PreviousPregnancies_Miscarriage { get; set; }
		public string PreviousPregnancies_StillBirth { get; set; }
		public string PreviousPregnancies_FetalAnomalyTop { get; set; }
		public string PreviousPregnancies_OtherTOP { get; set; }
		public string HistoryOfGeneticCondition { get; set; }
		public string HistoryOfGeneticConditionDetails { get; set; }
		public string CurrentPregnancy { get; set; }
		public DateTime? PatientDOB { get; set; }
		public string OutcomeOfBirth { get; set; }
		public string Gender { get; set; }
		public string GestationalAge { get; set; }
		public int? Weight { get; set; }
		public string BirthWeightRange { get; set; }
		public decimal? Length { get; set; }
		public decimal? HeadCircumference { get; set; }
		public string BANCVisits { get; set; }
		public string Discharged { get; set; }
		public DateTime? DischargedDate { get; set; }
		public string Deceased { get; set; }
		public DateTime? DeceasedDate { get; set; }
		public string DeceasedDetails { get; set; }
		public string Referral { get; set; }
		/// <summary>
		/// The child lists are not columns of Cases; each child type has its own auto-increment Id
		/// and carries the case ids, so it can be kept as separate rows.
		/// </summary>
		[Ignore]
		public List<Referral> Referrals { get; set; }
		[Ignore]
		public List<CounsellingGiven> CounsellingGivenBy { get; set; }
		[Ignore]
		public List<InvestigationsPrenatal> InvestigationsPrenatals { get; set; }
		public string InvestigationsPrenatalOther { get; set; }
		[Ignore]
		public List<InvestigationsPostnatal> InvestigationsPostnatals { get; set; }
		public string InvestigationsPostnatalOther { get; set; }
		public string AdditionalNotes { get; set; }
	}

	/// <summary>
	/// CaseGUID is written to JSON as UploadCaseUUID, the name Cases.CaseUUID uses, and
	/// OnlineCaseUUID holds the server id; Referral and both investigation types follow the same
	/// shape.
	/// </summary>
	public class CounsellingGiven
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public Guid OnlineCaseUUID { get; set; }
		[JsonProperty(PropertyName = "UploadCaseUUID")]
		public Guid CaseGUID { get; set; }
		public string CounsellingGivenBy { get; set; }
	}

	public class Referral
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public Guid OnlineCaseUUID { get; set; }
		[JsonProperty(PropertyName = "UploadCaseUUID")]
		public Guid CaseGUID { get; set; }
		public DateTime? ReferralDate { get; set; }
		public string ReferralDetails { get; set; }
	}

	public class InvestigationsPrenatal
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public Guid OnlineCaseUUID { get; set; }
		[JsonProperty(PropertyName = "UploadCaseUUID")]
		public Guid CaseGUID { get; set; }
		public string InvestigationPrenatal { get; set; }
	}

	public class InvestigationsPostnatal
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public Guid OnlineCaseUUID { get; set; }
		[JsonProperty(PropertyName = "UploadCaseUUID")]
		public Guid CaseGUID { get; set; }
		public string InvestigationPostnatal { get; set; }
	}

	[Table("ObservationLog")]
	public class ObservationLog
	{
		public ObservationLog()
		{

		}

		/// <summary>
		/// Copies each field from obLog; the id strings round-trip through ToString and TryParse,
		/// so the copy keeps the same GUIDs. A null obLog throws NullReferenceException.
		/// </summary>
		public ObservationLog(ObservationLog obLog)
		{
			this.Id = obLog.Id;
			this.ObservationLogUUID = obLog.ObservationLogUUID;
			this.OnlineObservationUUID = obLog.OnlineObservationUUID;
			this.CaseUUID = obLog.CaseUUID;
			this.ParentAnatomyId = obLog.ParentAnatomyId;
			this.IDCode = obLog.IDCode;
			this.ICDCode = obLog.ICDCode;
			this.CaseReference = obLog.CaseReference;
			this.ObservationTitle = obLog.ObservationTitle;
			this.ObservationNote = obLog.ObservationNote;
			this.ObservationDescription = obLog.ObservationDescription;
			this.ObservationDate = obLog.ObservationDate;
			// A null image list stays null on the copy. Otherwise the copy gets a new list holding
			// the same ObservationImageMeta objects, so adding or removing images leaves the
			// source alone but editing an item affects both.
			if (obLog.ObservationImages != null) {
			this.ObservationImages = new List<ObservationImageMeta>(obLog.ObservationImages);
			}
			this.ExpectedPhotosForObservation = obLog.ExpectedPhotosForObservation;
			this.EditingIcdCode = obLog.EditingIcdCode;
		}

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		[Indexed]
		[JsonProperty(PropertyName = "UploadObservationUUID")]
		public string ObservationLogUUID { get { return this._guid.ToString(); } set { Guid.TryParse(value, out this._guid); } }
		Guid _guid = Guid.Empty;
		[Ignore]
		[JsonIgnore]
		public Guid ObservationlogGUID { get { return this._guid; } set { this._guid = value; } }
		public string OnlineObservationUUID { get { return this._onlineObservationGuid.ToString(); } set { Guid.TryParse(value, out this._onlineObservationGuid); } }
		Guid _onlineObservationGuid = Guid.Empty;
		[Ignore]
		[JsonIgnore]
		public Guid OnlineObservationlogGUID { get { return this._onlineObservationGuid; } set { this._onlineObservationGuid = value; } }
		/// <summary>
		/// The case link is exposed only as a string; no public Guid property reads this field.
		/// </summary>
		Guid _caseGuid = Guid.Empty;
		[Indexed]
		public string CaseUUID { get { return this._caseGuid.ToString(); } set { Guid.TryParse(value, out this._caseGuid); } }
		/// <summary>
		/// Stored as ParentAnatomyId but sent as AnatomyId.
		/// </summary>
		[Indexed]
		[JsonProperty(PropertyName = "AnatomyId")]
		public int ParentAnatomyId { get; set; }
		[Indexed]
		public string IDCode { get; set; }
		[Indexed]
		public string ICDCode { get; set; }
		[Indexed]
		public string CaseReference { get; set; }
		public string ObservationTitle { get; set; }
		public string ObservationNote { get; set; }
		public string ObservationDescription { get; set; }
		DateTime observationDate;
		[JsonIgnore]
		public DateTime ObservationDate { get { return this.observationDate; } set { this.observationDate = value; } }
		[Ignore]
		[JsonProperty(PropertyName = "ObservationDate")]
		public string ObservationDateString
		{
			get { return this.observationDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				String sObservationDate = value;
				DateTime dObservationDate = new DateTime();
				var dateTimeProvider = System.Globalization.CultureInfo.InvariantCulture;
				DateTime.TryParseExact(sObservationDate, "yyyy-MM-dd HH:mm:ss", dateTimeProvider, System.Globalization.DateTimeStyles.None, out dObservationDate);
				if (dObservationDate > new DateTime(1979, 1, 1) && this.observationDate < new DateTime(1979, 1, 1))
				{
					this.observationDate = dObservationDate;
				}
			}
		}
		/// <summary>
		/// The image list, expected photo count and editing flag live only in memory and JSON, not
		/// in the table; ObservationImages is null on a new log.
		/// </summary>
		[Ignore]
		public List<ObservationImageMeta> ObservationImages { get; set; }
		[Ignore]
		public int ExpectedPhotosForObservation { get; set; }
		[Ignore]
		public bool EditingIcdCode { get; set; }
	}

	[Table("ObservationImageData")]
	public class ObservationImageData
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		[Indexed]
		public string ObservationLogUUID { get; set; }
		public string OnlineObservationLogUUID { get; set; }
		public long OnlinePhotoId { get; set; }
		[Indexed]
		public int ObservationLogId { get; set; }        
		[Indexed]
		public string FileName { get; set; }
		public byte[] Content { get; set; }
		public byte[] ThumbnailContent { get; set; }
		public string MimeType { get; set; }
		public bool Saved { get; set; }
		public bool ConfirmedUploaded { get; set; }
		public bool Video { get; set; }
	}
}
