// Stand-in for the GBDDC data server: what it holds (institutions, contributors, cases, observations, photos, videos).
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GbddcStub
{
	public sealed record Centre(Guid CentreUUID, string CentreName, bool DefaultCentre, bool Active);

	public sealed record Institution(string Code, Guid InstitutionUUID, string Name, bool MayRecord, bool UsesCentres, string CentreLabelName, string CentresLabelName, List<Centre> Centres)
	{
		public Guid DefaultCentreUUID => Centres.FirstOrDefault(c => c.DefaultCentre)?.CentreUUID ?? Guid.Empty;

		public bool HasCentre(Guid centre) => Centres.Any(c => c.CentreUUID == centre && c.Active);
	}

	public sealed record StoredContributor
	{
		public Guid OnlineContributorUUID { get; init; }
		public Guid LocalContributorUUID { get; init; }
		public Guid TokenU { get; init; }
		public Guid TokenP { get; init; }
		public string InstitutionCode { get; init; }
		public Guid InstitutionUUID { get; init; }
		public Guid CentreUUID { get; init; }
		public string Name { get; init; }
		public string Email { get; init; }
		public string Profession { get; init; }
		public string Country { get; init; }
		public string Hospital { get; init; }
		public int AuthenticationCount { get; init; }
		public double? AppVersion { get; init; }
		public int Updates { get; init; }
		public int UsageReports { get; init; }
	}

	public sealed record StoredCase(Guid OnlineCaseUUID, Guid UploadCaseUUID, Guid OnlineContributorUUID, Guid CentreUUID, string CaseReference, string CaseDate, int AgeInDays, string BirthType, string TermType, string Json);

	public sealed record StoredObservation(Guid OnlineObservationUUID, Guid UploadObservationUUID, Guid OnlineCaseUUID, string IDCode, string ICDCode, string ObservationTitle, string ObservationDate);

	public sealed record StoredPhoto(long OnlinePhotoId, Guid OnlineObservationUUID, int UploadedId, string Name, string MimeType, bool Video, byte[] Content);

	internal sealed class Store
	{
		public readonly object Lock = new object();
		public readonly List<Institution> Institutions;
		public readonly List<string> Videos;
		public readonly Dictionary<Guid, StoredContributor> Contributors = new Dictionary<Guid, StoredContributor>();
		public readonly Dictionary<Guid, StoredCase> Cases = new Dictionary<Guid, StoredCase>();
		public readonly Dictionary<Guid, StoredObservation> Observations = new Dictionary<Guid, StoredObservation>();
		public readonly Dictionary<(Guid, int), StoredPhoto> Photos = new Dictionary<(Guid, int), StoredPhoto>();
		public long LastPhotoId;
		public int UsageUpdates;
		public volatile bool RefusePhotos;

		public Store()
		{
			Institutions = JsonSerializer.Deserialize<List<Institution>>(ReadData("institutions.json"))
				.Select(i => i with { Centres = i.Centres ?? new List<Centre>() }).ToList();
			Videos = JsonSerializer.Deserialize<List<string>>(ReadData("videos.json"));
		}

		// The data files sit next to the assembly (ServerData/); the embedded copy is the fallback.
		static string ReadData(string name)
		{
			var file = Path.Combine(AppContext.BaseDirectory, "ServerData", name);
			if (File.Exists(file))
			{
				return File.ReadAllText(file);
			}
			using var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("ServerData/" + name);
			using var r = new StreamReader(s);
			return r.ReadToEnd();
		}

		public Institution FindInstitution(string code)
		{
			code = (code ?? "").Trim();
			return Institutions.FirstOrDefault(i => string.Equals(i.Code, code, StringComparison.OrdinalIgnoreCase));
		}

		public Institution InstitutionOf(StoredContributor c) => Institutions.FirstOrDefault(i => i.InstitutionUUID == c.InstitutionUUID);

		// "GBDDC base64(U:P:AppUUID)" → the contributor those tokens were issued to, or null.
		public StoredContributor Authenticate(string header)
		{
			var parts = DecodeHeader(header, "GBDDC");
			if (parts == null || parts.Length != 3 || !Guid.TryParse(parts[0], out var u) || !Guid.TryParse(parts[1], out var p) || !Guid.TryParse(parts[2], out _))
			{
				return null;
			}
			lock (Lock)
			{
				return Contributors.Values.FirstOrDefault(c => c.TokenU == u && c.TokenP == p);
			}
		}

		public static string[] DecodeHeader(string header, string scheme)
		{
			if (header == null || !header.StartsWith(scheme + " ", StringComparison.Ordinal))
			{
				return null;
			}
			try
			{
				return Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(scheme.Length + 1).Trim())).Split(':');
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public static byte[] VideoBytes(string name)
		{
			var seed = SHA256.HashData(Encoding.UTF8.GetBytes(name));
			var bytes = new byte[2048 + seed[0] * 8];
			byte[] ftyp = { 0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m', (byte)'m', (byte)'p', (byte)'4', (byte)'1' };
			ftyp.CopyTo(bytes, 0);
			var rest = bytes.Length - ftyp.Length;
			bytes[24] = (byte)(rest >> 24); bytes[25] = (byte)(rest >> 16); bytes[26] = (byte)(rest >> 8); bytes[27] = (byte)rest;
			Encoding.ASCII.GetBytes("free").CopyTo(bytes, 28);
			for (int i = 32; i < bytes.Length; i++)
			{
				bytes[i] = seed[i % seed.Length];
			}
			return bytes;
		}
	}

	// Lenient reading of the Newtonsoft JSON the app sends.
	internal static class J
	{
		public static JsonElement? Prop(JsonElement e, string name)
		{
			if (e.ValueKind != JsonValueKind.Object)
			{
				return null;
			}
			foreach (var p in e.EnumerateObject())
			{
				if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return p.Value;
				}
			}
			return null;
		}

		public static string Str(JsonElement e, string name)
		{
			var v = Prop(e, name);
			if (v == null || v.Value.ValueKind == JsonValueKind.Null)
			{
				return null;
			}
			return v.Value.ValueKind == JsonValueKind.String ? v.Value.GetString() : v.Value.GetRawText();
		}

		public static Guid Gid(JsonElement e, string name) => Guid.TryParse(Str(e, name), out var g) ? g : Guid.Empty;

		public static int Int(JsonElement e, string name) => int.TryParse(Str(e, name), out var i) ? i : 0;

		public static double? Dbl(JsonElement e, string name) => double.TryParse(Str(e, name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;

		public static bool Bool(JsonElement e, string name) => string.Equals(Str(e, name), "true", StringComparison.OrdinalIgnoreCase);

		public static IEnumerable<JsonElement> Arr(JsonElement e, string name)
		{
			var v = Prop(e, name);
			return v != null && v.Value.ValueKind == JsonValueKind.Array ? v.Value.EnumerateArray() : Enumerable.Empty<JsonElement>();
		}
	}
}
