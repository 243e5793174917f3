// Stand-in for the GBDDC data server: the endpoints the app calls, each also under /ubomi, and the video files.
using System.Text.Json;

namespace GbddcStub
{
	internal static class Api
	{
		static readonly JsonSerializerOptions Out = new JsonSerializerOptions { PropertyNamingPolicy = null };

		static IResult Json(object body, int status = 200) => Results.Json(body, Out, statusCode: status);

		static IResult Fail(int status, string message) => Json(new { Message = message }, status);

		static RequestDelegate H(Func<HttpContext, Task<IResult>> handler) => async ctx => await (await handler(ctx)).ExecuteAsync(ctx);

		public static void Map(WebApplication app, Store s)
		{
			foreach (var pre in new[] { "", "/ubomi" })
			{
				app.MapPost(pre + "/api/Register", H(ctx => Register(ctx, s)));
				app.MapPost(pre + "/api/RegistrationUpdate", H(ctx => RegistrationUpdate(ctx, s)));
				app.MapGet(pre + "/api/Centres/GetCentres/{code}", H(ctx => Task.FromResult(Centres((string)ctx.Request.RouteValues["code"], s))));
				app.MapPost(pre + "/api/Cases/UploadCase", H(ctx => UploadCase(ctx, s)));
				app.MapPost(pre + "/api/Cases/UploadObservationImageV2", H(ctx => UploadPhoto(ctx, s)));
				app.MapPost(pre + "/api/AppUsageTrackingMultipleUpdate", H(ctx => UsageTracking(ctx, s)));
			}
			app.MapGet("/videos/{name}", H(ctx => Task.FromResult(Video((string)ctx.Request.RouteValues["name"], s))));
			app.MapGet("/", H(ctx => Task.FromResult(Results.Text(Summary(s) + "\n"))));
		}

		static string Summary(Store s)
		{
			lock (s.Lock)
			{
				return $"GBDDC stand-in server: {s.Institutions.Count} institutions, {s.Contributors.Count} contributors, {s.Cases.Count} cases, {s.Observations.Count} observations, {s.Photos.Count} photos";
			}
		}

		static async Task<JsonElement?> ReadJson(HttpContext ctx)
		{
			try
			{
				using var doc = await JsonDocument.ParseAsync(ctx.Request.Body);
				return doc.RootElement.Clone();
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static string AuthHeader(HttpContext ctx) => ctx.Request.Headers["Authentication"].ToString();

		static string CheckContributor(Institution inst, JsonElement b)
		{
			if (string.IsNullOrWhiteSpace(J.Str(b, "ContributorName")))
			{
				return "The contributor name is required";
			}
			var centre = J.Gid(b, "ContributorCentreUUID");
			if (centre != Guid.Empty && !inst.HasCentre(centre))
			{
				return $"The {(string.IsNullOrEmpty(inst.CentreLabelName) ? "centre" : inst.CentreLabelName)} {centre} is not one of {inst.Name}";
			}
			return null;
		}

		static StoredContributor Fill(StoredContributor c, JsonElement b) => c with
		{
			LocalContributorUUID = J.Gid(b, "LocalContributorUUID"),
			CentreUUID = J.Gid(b, "ContributorCentreUUID"),
			Name = J.Str(b, "ContributorName"),
			Email = J.Str(b, "ContributorEmail"),
			Profession = J.Str(b, "ContributorProfession"),
			Country = J.Str(b, "ContributorCountry"),
			Hospital = J.Str(b, "ContributorHospital"),
			AuthenticationCount = J.Int(b, "AuthenticationCount"),
			AppVersion = J.Dbl(b, "AppVersion")
		};

		// The app reads this answer as Dictionary<string,string>: flat, no arrays.
		static object Registration(StoredContributor c) => new
		{
			IsSuccess = true,
			ErrorMessage = "",
			OnlineContributorUUID = c.OnlineContributorUUID,
			InstitutionUUID = c.InstitutionUUID,
			ContributorUserAppU = c.TokenU,
			ContributorUserAppP = c.TokenP
		};

		static async Task<IResult> Register(HttpContext ctx, Store s)
		{
			var parts = Store.DecodeHeader(AuthHeader(ctx), "GBDDCR");
			if (parts == null || parts.Length != 2 || !Guid.TryParse(parts[1], out _))
			{
				return Results.Unauthorized();
			}
			var inst = s.FindInstitution(parts[0]);
			if (inst == null)
			{
				return Fail(400, $"The institution code {parts[0]} is not known");
			}
			var body = await ReadJson(ctx);
			if (body == null || body.Value.ValueKind != JsonValueKind.Object)
			{
				return Fail(400, "The contributor details could not be read");
			}
			var error = CheckContributor(inst, body.Value);
			if (error != null)
			{
				return Fail(400, error);
			}
			var c = Fill(new StoredContributor { OnlineContributorUUID = Guid.NewGuid(), TokenU = Guid.NewGuid(), TokenP = Guid.NewGuid(), InstitutionCode = inst.Code, InstitutionUUID = inst.InstitutionUUID }, body.Value);
			lock (s.Lock)
			{
				s.Contributors[c.OnlineContributorUUID] = c;
			}
			return Json(Registration(c));
		}

		static async Task<IResult> RegistrationUpdate(HttpContext ctx, Store s)
		{
			var c = s.Authenticate(AuthHeader(ctx));
			if (c == null)
			{
				return Results.Unauthorized();
			}
			var body = await ReadJson(ctx);
			if (body == null || body.Value.ValueKind != JsonValueKind.Object)
			{
				return Fail(400, "The contributor details could not be read");
			}
			var error = CheckContributor(s.InstitutionOf(c), body.Value);
			if (error != null)
			{
				return Fail(400, error);
			}
			lock (s.Lock)
			{
				if (!s.Contributors.TryGetValue(c.OnlineContributorUUID, out c))
				{
					return Results.Unauthorized();
				}
				c = Fill(c, body.Value) with { Updates = c.Updates + 1 };
				s.Contributors[c.OnlineContributorUUID] = c;
			}
			return Json(Registration(c));
		}

		static IResult Centres(string code, Store s)
		{
			var inst = s.FindInstitution(code);
			if (inst == null)
			{
				return Json(new { InstitutionUUID = Guid.Empty, UsesCentres = false, CentreLabelName = (string)null, CentresLabelName = (string)null, DefaultCentreUUID = Guid.Empty, Centres = Array.Empty<object>(), IsSuccess = false, ErrorMessage = $"The institution code {code} is not known" }, 404);
			}
			return Json(new
			{
				inst.InstitutionUUID,
				inst.UsesCentres,
				inst.CentreLabelName,
				inst.CentresLabelName,
				inst.DefaultCentreUUID,
				Centres = inst.Centres.Select(c => new { c.CentreUUID, inst.InstitutionUUID, c.CentreName, c.DefaultCentre, c.Active }),
				IsSuccess = true,
				ErrorMessage = ""
			});
		}

		static object PhotoDto(StoredPhoto p) => new { ID = p.UploadedId, PhotoName = p.Name, ConfirmedSaved = true, p.OnlinePhotoId };

		static async Task<IResult> UploadCase(HttpContext ctx, Store s)
		{
			var c = s.Authenticate(AuthHeader(ctx));
			if (c == null)
			{
				return Results.Unauthorized();
			}
			var inst = s.InstitutionOf(c);
			if (inst == null || !inst.MayRecord)
			{
				return Fail(403, "Contributors of this institution may not upload cases");
			}
			var body = await ReadJson(ctx);
			if (body == null || J.Prop(body.Value, "CaseLogs")?.ValueKind != JsonValueKind.Array)
			{
				return Fail(400, "CaseLogs could not be read");
			}
			var errors = new List<string>();
			var dtos = new List<object>();
			lock (s.Lock)
			{
				foreach (var e in J.Arr(body.Value, "CaseLogs"))
				{
					var up = J.Gid(e, "UploadCaseUUID");
					var reference = J.Str(e, "CaseReference") ?? "";
					if (up == Guid.Empty)
					{
						errors.Add($"Case {reference}: no UploadCaseUUID");
						continue;
					}
					var centre = J.Gid(e, "CentreUUID");
					if (centre == Guid.Empty)
					{
						centre = J.Gid(e, "ContributorCentreUUID");
					}
					if (inst.UsesCentres && !inst.HasCentre(centre))
					{
						errors.Add($"Case {reference}: a {inst.CentreLabelName} of {inst.Name} is required");
						continue;
					}
					var online = s.Cases.TryGetValue(up, out var old) ? old.OnlineCaseUUID : Guid.NewGuid();
					s.Cases[up] = new StoredCase(online, up, c.OnlineContributorUUID, centre, reference, J.Str(e, "CaseDate"), J.Int(e, "AgeInDays"), J.Str(e, "BirthType"), J.Str(e, "TermType"), e.GetRawText());
					var obs = new List<object>();
					foreach (var o in J.Arr(e, "Observations"))
					{
						var uo = J.Gid(o, "UploadObservationUUID");
						if (uo == Guid.Empty)
						{
							errors.Add($"Case {reference}: an observation without UploadObservationUUID");
							continue;
						}
						var onlineObs = s.Observations.TryGetValue(uo, out var oldObs) && oldObs.OnlineCaseUUID == online ? oldObs.OnlineObservationUUID : Guid.NewGuid();
						s.Observations[uo] = new StoredObservation(onlineObs, uo, online, J.Str(o, "IDCode"), J.Str(o, "ICDCode"), J.Str(o, "ObservationTitle"), J.Str(o, "ObservationDate"));
						var photos = s.Photos.Values.Where(p => p.OnlineObservationUUID == onlineObs).Select(PhotoDto).ToList();
						obs.Add(new { OnlineObservationUUID = onlineObs, UploadObservationUUID = uo, ExpectedPhotosForObservation = J.Int(o, "ExpectedPhotosForObservation"), ConfirmedPhotosForObservation = photos.Count, Photos = photos });
					}
					dtos.Add(new { UploadCaseUUID = up, CaseReference = reference, OnlineCaseUUID = online, ExpectedObservationsForCase = J.Int(e, "ExpectedObservationsForCase"), ConfirmedObservationsForCase = obs.Count, ObservationResponses = obs });
				}
			}
			return Json(new { CaseLogs = dtos, IsSuccess = dtos.Count > 0 || errors.Count == 0, ErrorMessage = string.Join("\n", errors) });
		}

		static async Task<IResult> UploadPhoto(HttpContext ctx, Store s)
		{
			var c = s.Authenticate(AuthHeader(ctx));
			if (c == null)
			{
				return Results.Unauthorized();
			}
			if (s.RefusePhotos)
			{
				return Fail(503, "Photos cannot be stored now");
			}
			if (!ctx.Request.HasFormContentType)
			{
				return Fail(400, "multipart/form-data expected");
			}
			var form = await ctx.Request.ReadFormAsync();
			var image = form.Files.GetFile("thisIsTheImage");
			string text = form["thisIsThePhotoRequestData"];
			var dataPart = form.Files.GetFile("thisIsThePhotoRequestData");
			if (dataPart != null)
			{
				using var r = new StreamReader(dataPart.OpenReadStream());
				text = await r.ReadToEndAsync();
			}
			JsonElement d;
			try
			{
				d = JsonDocument.Parse(text ?? "").RootElement.Clone();
			}
			catch (JsonException)
			{
				return Fail(400, "thisIsThePhotoRequestData could not be read");
			}
			byte[] bytes = null;
			if (image != null && image.Length > 0)
			{
				using var ms = new MemoryStream();
				await image.CopyToAsync(ms);
				bytes = ms.ToArray();
			}
			else if (!string.IsNullOrEmpty(J.Str(d, "ImageB64")))
			{
				try { bytes = Convert.FromBase64String(J.Str(d, "ImageB64")); } catch (FormatException) { }
			}
			if (bytes == null || bytes.Length == 0)
			{
				return Fail(400, "thisIsTheImage is missing or empty");
			}
			var obsId = J.Gid(d, "OnlineObservationUUID");
			var caseId = J.Gid(d, "OnlineCaseUUID");
			lock (s.Lock)
			{
				var obs = s.Observations.Values.FirstOrDefault(o => o.OnlineObservationUUID == obsId);
				if (obs == null || obs.OnlineCaseUUID != caseId)
				{
					return Fail(404, $"The observation {obsId} of case {caseId} is not known");
				}
				var uploaded = J.Int(d, "UploadedId");
				var id = s.Photos.TryGetValue((obsId, uploaded), out var old) ? old.OnlinePhotoId : ++s.LastPhotoId;
				var photo = new StoredPhoto(id, obsId, uploaded, J.Str(d, "Name") ?? image?.FileName, J.Str(d, "MimeType"), J.Bool(d, "Video"), bytes);
				s.Photos[(obsId, uploaded)] = photo;
				return Json(PhotoDto(photo));
			}
		}

		static async Task<IResult> UsageTracking(HttpContext ctx, Store s)
		{
			var c = s.Authenticate(AuthHeader(ctx));
			if (c == null)
			{
				return Results.Unauthorized();
			}
			var body = await ReadJson(ctx);
			if (body == null || body.Value.ValueKind != JsonValueKind.Array)
			{
				return Fail(400, "A list of AppUsageTracking was expected");
			}
			var results = new List<object>();
			lock (s.Lock)
			{
				foreach (var e in body.Value.EnumerateArray())
				{
					var sent = J.Str(e, "OnlineContributorUUID");
					if (!Guid.TryParse(sent, out var g) || !s.Contributors.TryGetValue(g, out var k))
					{
						continue;
					}
					s.Contributors[g] = k with
					{
						AuthenticationCount = J.Int(e, "AuthenticationCount"),
						AppVersion = J.Dbl(e, "AppVersion") ?? k.AppVersion,
						Country = J.Str(e, "ContributorCountry") ?? k.Country,
						UsageReports = k.UsageReports + 1
					};
					s.UsageUpdates++;
					results.Add(new { OnlineContributorUUID = sent, Updated = true });
				}
			}
			return Json(new { ErrorMessage = "", IsSuccess = true, AppUsageTrackingResults = results });
		}

		static IResult Video(string name, Store s)
		{
			return s.Videos.Contains(name) ? Results.Bytes(Store.VideoBytes(name), "video/mp4") : Results.NotFound();
		}
	}
}
