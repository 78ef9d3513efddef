/*
 * Wraps the mobile client's calls to the registration and categorization web service. Each public
 * method gets an HttpClient from CreateHttpClient, sends one request and turns the response into a
 * result model or a bool. Along the way it writes results into the local database from
 * DatabaseFactory.CurrentDatabase(). Transport exceptions are logged through CloudLogger and
 * become a localized UnexpectedError, false or an empty result instead of propagating. Failed
 * responses copy any Retry-After delta into BlockedOffset and get their message from
 * GetValidationErrorMessage. Successful registration responses pass through
 * ParseEmailRegistrationInformation or ParseCodeRegistrationInformation into
 * ParseRegistrationInformation, and a parse that reports an error is followed by
 * RemoveRegistration on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Categories;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using PRIRADEX.bellatia.MobileClient.Services.Factories;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRADEX.bellatia.MobileClient.Services
{
	/// <summary>
	/// Stateless helpers; all persistent state lives in the database returned by
	/// DatabaseFactory.CurrentDatabase(), which is read and written by registration id.
	/// </summary>
	public static class MobileService
	{
		/// <summary>
		/// Posts the address, the registration id as "deviceid" and the UI culture's two-letter
		/// code to the email registration endpoint. A successful body is read only for IsDemoUser,
		/// which becomes IsDemoDomain. A successful empty body returns the model with no error set.
		/// A failure yields a mapped error message plus BlockedOffset when the server sent a
		/// Retry-After delta.
		/// </summary>
		public static async Task<RegisterMailResult> RegisterMail(Guid registrationId, string emailAddress)
		{
			var resultModel = new RegisterMailResult();

			using var client = CreateHttpClient( registrationId );
			// Uses Resources.Culture, the culture the app's localized strings use, so the language
			// header matches the client's resources.
			client.DefaultRequestHeaders.Add( "Accept-Language", Resources.Culture.TwoLetterISOLanguageName );
			// Clears whatever Accept values the factory client carries before JSON is requested on
			// the next line.
			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Add( "Accept", "application/json" );

			var jsonBody = new JObject { new JProperty( "email", emailAddress ), new JProperty( "deviceid", registrationId ), new JProperty( "culture", Resources.Culture.TwoLetterISOLanguageName ) };

			var content = new StringContent( JsonConvert.SerializeObject( jsonBody, Formatting.None ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PostAsync( ServiceUrlFactory.EmailRegistration(), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "AF06" );
				resultModel.ErrorMessage = Resources.UnexpectedError;
				return resultModel;
			}

			var responseContent = await resp.GetContentStringAsync();

			// IsSuccessStatusCode is true for any 2xx code, so both a 200 and a 201 with a body
			// reach this branch.
			if ( resp.IsSuccessStatusCode && !string.IsNullOrWhiteSpace( responseContent ) )
			{
				var responseJson = JObject.Parse( responseContent );
				var isDemo = responseJson.GetValue<bool>( "IsDemoUser" );
				resultModel.IsDemoDomain = isDemo;
				return resultModel;
			}

			if ( resp.IsSuccessStatusCode ) return resultModel;

			var header = resp.Headers;
			// Retry-After can be sent as a date or as a delay; Delta is only filled for the delay
			// form, so a date-form header leaves BlockedOffset null.
			if ( header.RetryAfter != null )
			{
				resultModel.BlockedOffset = header.RetryAfter.Delta;
			}

			resultModel.ErrorMessage = GetValidationErrorMessage( responseContent, true );

			return resultModel;
		}

		/// <summary>
		/// Sends the verification token with the device description (without its id) to confirm the
		/// mail registration. A 200 means the user still has to choose a region, so the region list
		/// is returned. Any other success code means the server finished the registration and its
		/// body is parsed into local records.
		/// </summary>
		public static async Task<RegistrationVerificationResult> ConfirmMailRegistration( Guid registrationId, string verificationToken )
		{
			var resultModel = new RegistrationVerificationResult();

			using var client = CreateHttpClient( registrationId );

			var jsonBody = new JObject { new JProperty( "token", verificationToken ), GetDeviceJsonProperty( registrationId, false ) };
			var content = new StringContent( JsonConvert.SerializeObject( jsonBody, Formatting.None ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PutAsync( ServiceUrlFactory.EmailRegistrationConfirmation( registrationId ), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "D937" );
				resultModel.ErrorMessage = Resources.UnexpectedError;
				return resultModel;
			}

			var responseContent = await resp.GetContentStringAsync();

			if ( !resp.IsSuccessStatusCode )
			{
				var header = resp.Headers;
				if ( header.RetryAfter != null )
				{
					resultModel.BlockedOffset = header.RetryAfter.Delta;
				}

				resultModel.ErrorMessage = GetValidationErrorMessage( responseContent, true );
				return resultModel;
			}

			// Only exactly 200 carries a region list; for example a 201 goes to the else branch
			// and is treated as a completed registration.
			if ( resp.StatusCode == HttpStatusCode.OK )
			{
				resultModel.Regions = ParseRegions( responseContent );
			}
			else
			{
				// Set before parsing, so the flag stays true even when parsing then reports an
				// error; callers need HasError as well.
				resultModel.IsRegistrationCompleted = true;
				var parsingResult = await ParseEmailRegistrationInformation( registrationId, responseContent, "1E2E" );
				resultModel.ErrorMessage = parsingResult.ErrorMessage;
				resultModel.HasError = parsingResult.HasError;
				if ( parsingResult.HasError )
				{
					// ParseRegistrationInformation reports an error when another local
					// registration already holds this remark group, so the new server-side
					// registration is deleted rather than left dangling.
					await RemoveRegistration( registrationId );
				}
			}

			return resultModel;
		}

		/// <summary>
		/// Finishes a mail registration for the remark group the user picked from the region list.
		/// It resends the verification token stored for this registration. On success it returns
		/// the parse result itself, while failures return resultModel.
		/// </summary>
		public static async Task<WebserviceResult> CompleteMailRegistration( Guid remarkGroupId, Guid registrationId )
		{
			var resultModel = new WebserviceResult();

			using var client = CreateHttpClient( registrationId );

			// Reads the token saved earlier in the flow; EmailRegistrations is indexed directly by
			// registration id.
			var jsonBody = new JObject { new JProperty( "token", DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations[registrationId].VerificationToken ) };
			var content = new StringContent( JsonConvert.SerializeObject( jsonBody, Formatting.None ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PutAsync( ServiceUrlFactory.EmailRegistrationCompletion( remarkGroupId, registrationId ), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "2761" );
				resultModel.ErrorMessage = Resources.UnexpectedError;
				return resultModel;
			}

			var responseContent = await resp.GetContentStringAsync();

			if ( !resp.IsSuccessStatusCode )
			{
				var header = resp.Headers;
				if ( header.RetryAfter != null )
				{
					resultModel.BlockedOffset = header.RetryAfter.Delta;
				}

				resultModel.ErrorMessage = GetValidationErrorMessage( responseContent, true );
				return resultModel;
			}

			var parsingResult = await ParseEmailRegistrationInformation( registrationId, responseContent, "B310" );
			if ( parsingResult.HasError )
			{
				await RemoveRegistration( registrationId );
			}

			return parsingResult;
		}

		/// <summary>
		/// Asks the server whether a stored registration is still valid and refreshes local records
		/// from the answer. With no completed registration at all it returns false without a
		/// request. Past that check isRegistered is true, so a network exception or an unexpected
		/// status such as 500 keeps reporting the registration as valid. Only 404 and 400 turn it
		/// into false.
		/// </summary>
		public static async Task<bool> VerifyRegistration( Guid registrationId )
		{
			var isRegistered = RegistrationManager.HasAnyCompletedRegistration();
			if ( !isRegistered )
			{
				return false;
			}

			// Picking the URL and the parser up front lets the request and response handling below
			// stay a single path for both registration methods.
			Func<string, string, Task<WebserviceResult>> responseParsingAction;
			string url;
			// ReSharper disable once ConvertIfStatementToSwitchStatement
			// ReSharper disable once InlineTemporaryVariable
			var registrationMethod = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId].RegistrationMethod;
			// Every method other than Code, Mail and Intune included, uses the email validation
			// endpoint and parser.
			if ( registrationMethod == RegistrationMethod.Code )
			{
				url = ServiceUrlFactory.CodeRegistrationValidation( registrationId );
				responseParsingAction = async ( jsonString, priradexId ) => await ParseCodeRegistrationInformation( registrationId, jsonString, priradexId );
			}
			else
			{
				url = ServiceUrlFactory.EmailRegistrationValidation( registrationId );
				responseParsingAction = async ( jsonString, priradexId ) => await ParseEmailRegistrationInformation( registrationId, jsonString, priradexId );
			}

			using var client = CreateHttpClient( registrationId );
			HttpResponseMessage resp;

			try
			{
				resp = await client.GetAsync( url );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "B680" );
				// isRegistered is always true at this point.
				return isRegistered;
			}

			var responseContent = await resp.GetContentStringAsync();

			if ( resp.IsSuccessStatusCode )
			{
				// The parse result is not inspected; the server's success alone decides the return
				// value of true.
				await responseParsingAction.Invoke( responseContent, "A3A3" );
				return true;
			}

			// Both codes are read as the server no longer knowing this registration.
			if ( resp.StatusCode == HttpStatusCode.NotFound ||
					resp.StatusCode == HttpStatusCode.BadRequest )
			{
				return false;
			}

			return isRegistered;
		}

		/// <summary>
		/// Deletes the registration on the server and returns true only on a 2xx response. A thrown
		/// exception is logged and returns false; nothing local is removed here.
		/// </summary>
		public static async Task<bool> RemoveRegistration( Guid registrationId )
		{
			using var client = CreateHttpClient( registrationId );

			HttpResponseMessage resp;

			try
			{
				resp = await client.DeleteAsync( ServiceUrlFactory.RemoveRegistration( registrationId ) );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "F1C4" );
				return false;
			}

			return resp.IsSuccessStatusCode;
		}

		/// <summary>
		/// Loads the categories this registration is subscribed to, keyed by CategoryId. A network
		/// exception, a failure status or a blank body gives an empty dictionary. A parse problem
		/// mid-array is logged and keeps the entries already added. For example, a second entry
		/// with the same CategoryId makes Add throw, which stops the loop and keeps only the first.
		/// </summary>
		public static async Task<Dictionary<string, SubscribedCategory>> GetSubscribedCategories( Guid registrationId )
		{
			var subscribedCategories = new Dictionary<string, SubscribedCategory>();

			using var client = CreateHttpClient( registrationId );

			HttpResponseMessage resp;

			try
			{
				resp = await client.GetAsync( ServiceUrlFactory.SubscribedCategories( registrationId ) );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "EF4A" );
				return subscribedCategories;
			}

			if ( !resp.IsSuccessStatusCode ) return subscribedCategories;

			var responseJsonString = await resp.Content.ReadAsStringAsync();

			if ( string.IsNullOrWhiteSpace( responseJsonString ) ) return subscribedCategories;

			try
			{
				var responseJsonArray = JArray.Parse( responseJsonString );
				// The cast to JObject throws for any array element that is not an object; that
				// lands in the catch below like other parse errors.
				foreach ( JObject item in responseJsonArray )
				{
					var categoryId = item.GetValue<string>( "CategoryId" );
					var forced = item.GetValue<bool>( "Forced" );
					subscribedCategories.Add( categoryId, new SubscribedCategory( categoryId, forced ) );
				}
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "6DDE" );
			}

			return subscribedCategories;
		}

		/// <summary>
		/// Reports which kinds of categorization change happened on the server since the last local
		/// hierarchy sync. Every flag starts false and stays false on any network, status or parse
		/// failure.
		/// </summary>
		public static async Task<CategorizationActualization> GetCategorizationActualization( Guid registrationId, Guid remarkGroupId )
		{
			var resultModel = new CategorizationActualization();

			using var client = CreateHttpClient( registrationId );

			HttpResponseMessage resp;

			try
			{
				resp = await client.GetAsync( ServiceUrlFactory.LastCategorizationActualization( remarkGroupId ) );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "B680" );
				return resultModel;
			}

			if ( !resp.IsSuccessStatusCode ) return resultModel;

			var content = await resp.Content.ReadAsStringAsync();
			if ( string.IsNullOrWhiteSpace( content ) ) return resultModel;

			try
			{
				var response = JObject.Parse( content );
				// Settings is indexed directly by registration id, so the categorization setting
				// must exist; ParseRegistrationInformation creates it on first registration.
				var synchronisationTimestampUtc = DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].LastHierarchySynchronizationTimestamp;

				( resultModel.HasNewCategorization, resultModel.HasUpdatedCategorization, resultModel.HasDeletedCategorization ) = (
					response.GetValue<DateTime?>( "LastCreatedOn" ) > synchronisationTimestampUtc,
					response.GetValue<DateTime?>( "LastUpdatedOn" ) > synchronisationTimestampUtc,
					response.GetValue<DateTime?>( "LastDeletedOn" ) > synchronisationTimestampUtc );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "81CC" );
			}

			return resultModel;
		}

		/// <summary>
		/// Downloads the full category hierarchy for the remark group and replaces the local copy
		/// for this registration. It then moves the sync timestamps forward. It returns false
		/// without touching the database when the request throws or the status is not 2xx.
		/// </summary>
		public static async Task<bool> GetCategoryHierarchy( Guid registrationId, Guid remarkGroupId )
		{
			using var client = CreateHttpClient( registrationId );

			HttpResponseMessage resp;

			try
			{
				resp = await client.GetAsync( ServiceUrlFactory.Categorization( remarkGroupId ) );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "5A9F" );
				return false;
			}

			if ( !resp.IsSuccessStatusCode )
				return resp.IsSuccessStatusCode;

			var responseJsonString = await resp.Content.ReadAsStringAsync();

			// Existing items are removed before the new ones are added, so categories deleted on
			// the server do not survive locally.
			await DatabaseFactory.CurrentDatabase().Categorizations.RemoveHierarchyItemsByRegistrationIdAsync( registrationId );

			var categorizationHierarchyItems = await CategorizationHierarchyManager.Parse( registrationId, responseJsonString );
			foreach ( var categorizationHierarchyItem in categorizationHierarchyItems )
			{
				await DatabaseFactory.CurrentDatabase().Categorizations.Hierarchy.AddOrUpdateAsync( categorizationHierarchyItem.Id, categorizationHierarchyItem, false );
			}

			// Moves StatusDeterminationTimestamp up to the previous sync time before that sync
			// time is overwritten. For example, with status 09:00, last sync 10:00 and now 11:00,
			// the result is status 10:00 and last sync 11:00. A status time already later than the
			// last sync is left alone.
			if ( DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].LastHierarchySynchronizationTimestamp > DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].StatusDeterminationTimestamp )
			{
				DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].StatusDeterminationTimestamp = DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].LastHierarchySynchronizationTimestamp;
			}

			// Stored in UTC; GetCategorizationActualization compares the server timestamps against
			// this value.
			DatabaseFactory.CurrentDatabase().Categorizations.Settings[registrationId].LastHierarchySynchronizationTimestamp = DateTime.UtcNow;

			return resp.IsSuccessStatusCode;
		}

		/// <summary>
		/// Registers a managed device using the email and token stored for a Mail or Intune
		/// registration, with the device id included. A 401 is answered with a "registration
		/// incomplete, please try again" message before the body is read. Otherwise the result
		/// handling is the same as ConfirmMailRegistration: a 200 returns regions and any other
		/// success is parsed, with the server registration removed when parsing reports an error.
		/// </summary>
		public static async Task<RegistrationVerificationResult> RegisterManagedDevice( Guid registrationId )
		{
			var resultModel = new RegistrationVerificationResult();

			var jsonBody = GetManagedDeviceRegistrationJsonObject( registrationId, true );

			using var client = CreateHttpClient( registrationId );
			var content = new StringContent( JsonConvert.SerializeObject( jsonBody, Formatting.None ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PostAsync( ServiceUrlFactory.ManagedDeviceRegistration(), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "CACA" );
				resultModel.ErrorMessage = Resources.UnexpectedError;
				return resultModel;
			}

			if ( resp.StatusCode == HttpStatusCode.Unauthorized )
			{
				resultModel.ErrorMessage = Resources.RegistrationIncomplete + " " + Resources.PleaseTryAgain;
				return resultModel;
			}

			var responseContent = await resp.GetContentStringAsync();

			if ( !resp.IsSuccessStatusCode )
			{
				var header = resp.Headers;
				if ( header.RetryAfter != null )
				{
					resultModel.BlockedOffset = header.RetryAfter.Delta;
				}

				resultModel.ErrorMessage = GetValidationErrorMessage( responseContent, true );
				return resultModel;
			}

			if ( resp.StatusCode == HttpStatusCode.OK )
			{
				resultModel.Regions = ParseRegions( responseContent );
			}
			else
			{
				var parsingResult = await ParseEmailRegistrationInformation( registrationId, responseContent, "E490" );
				resultModel.ErrorMessage = parsingResult.ErrorMessage;
				resultModel.HasError = parsingResult.HasError;
				if ( parsingResult.HasError )
				{
					await RemoveRegistration( registrationId );
				}
			}

			return resultModel;
		}


		/// <summary>
		/// Same request body as RegisterManagedDevice, posted to the endpoint for a chosen remark
		/// group. Every success code is parsed as registration information here, and the parse
		/// result is returned directly.
		/// </summary>
		public static async Task<WebserviceResult> RegisterManagedDeviceForRemarkgroup( Guid remarkGroupId, Guid registrationId )
		{
			var resultModel = new RegistrationVerificationResult();

			var jsonBody = GetManagedDeviceRegistrationJsonObject( registrationId, true );

			using var client = CreateHttpClient( registrationId );
			var content = new StringContent( JsonConvert.SerializeObject( jsonBody, Formatting.None ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PostAsync( ServiceUrlFactory.ManagedDeviceRegistrationForRemarkgroup(remarkGroupId), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "E773" );
				resultModel.ErrorMessage = Resources.UnexpectedError;
				return resultModel;
			}

			if ( resp.StatusCode == HttpStatusCode.Unauthorized )
			{
				resultModel.ErrorMessage = Resources.RegistrationIncomplete + " " + Resources.PleaseTryAgain;
				return resultModel;
			}

			var responseContent = await resp.GetContentStringAsync();

			if ( !resp.IsSuccessStatusCode )
			{
				var header = resp.Headers;
				if ( header.RetryAfter != null )
				{
					resultModel.BlockedOffset = header.RetryAfter.Delta;
				}

				resultModel.ErrorMessage = GetValidationErrorMessage( responseContent, true );
				return resultModel;
			}

			var parsingResult = await ParseEmailRegistrationInformation( registrationId, responseContent, "5048" );
			if ( parsingResult.HasError )
			{
				await RemoveRegistration( registrationId );
			}

			return parsingResult;
		}

		/// <summary>
		/// Sends the full list of subscribed category ids for this registration to the server as a
		/// replacement list. The list includes subscriptions whose RegistrationId is this
		/// registration or Guid.Empty. Returns true only on a 2xx response.
		/// </summary>
		public static async Task<bool> RegisterCategorySubscriptions( Guid registrationId )
		{
			using var client = CreateHttpClient( registrationId );

			var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions
					.Where( subscription => subscription.Value.RegistrationId == registrationId || subscription.Value.RegistrationId == Guid.Empty ).Select( subscription => subscription.Value.CategoryId );


			// JProperty turns the id sequence into a JSON array, for example
			// {"categories":["a","b"]}; an empty selection sends an empty array.
			var json = new JObject { new JProperty( "categories", subscribedCategories ) };
			var content = new StringContent( JsonConvert.SerializeObject( json ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PutAsync( ServiceUrlFactory.SubscribeCategories( registrationId ), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "EE2F" );
				return false;
			}

			if ( resp.IsSuccessStatusCode ) return true;
			// A 404 means the server has dropped this registration; the user is told through
			// ShowRegistrationInvalidInfo and the method still returns false.
			if ( resp.StatusCode == HttpStatusCode.NotFound )
			{
				RegistrationManager.ShowRegistrationInvalidInfo( registrationId, Resources.RegistrationsRemoved );
			}

			return false;
		}

		/// <summary>
		/// Sends a body-less PATCH to the version endpoint for this registration. Only on success
		/// does it record the running app version as StoredAppVersion, so the stored value reflects
		/// what the server has accepted. A 404 is handled like in RegisterCategorySubscriptions.
		/// </summary>
		public static async Task<bool> UpdateVersion( Guid registrationId )
		{
			using var client = CreateHttpClient( registrationId );

			HttpResponseMessage resp;

			try
			{
				var request = new HttpRequestMessage( new HttpMethod( "PATCH" ), ServiceUrlFactory.MobileClientVersionActualization( registrationId ) );
				resp = await client.SendAsync( request );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "EE2F" );
				return false;
			}

			if ( resp.IsSuccessStatusCode )
			{
				DatabaseFactory.CurrentDatabase().WebServiceSettings.Items[registrationId].StoredAppVersion = EssentialsFactory.CurrentEssentials().ApplicationVersion;
				return true;
			}

			if ( resp.StatusCode == HttpStatusCode.NotFound )
			{
				RegistrationManager.ShowRegistrationInvalidInfo( registrationId, Resources.RegistrationsRemoved );
			}

			return false;
		}

		/// <summary>
		/// Registers with the code stored for this registration, sending the device description
		/// with its id. A 404 is shown as an incorrect code; other failures go through the usual
		/// error mapping. On success the response is parsed as a code registration, which also
		/// stores the code label, and the server registration is removed if parsing reports an
		/// error.
		/// </summary>
		public static async Task<WebserviceResult> RegisterWithCode( Guid registrationId )
		{
			var resultModel = new WebserviceResult();

			using var client = CreateHttpClient( registrationId );

			var jsonBody = new JObject
			{
				new JProperty( "RegistrationCode", DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations[registrationId].Code ),
				GetDeviceJsonProperty( registrationId, true )
			};

			var content = new StringContent( JsonConvert.SerializeObject( jsonBody, Formatting.None ), Encoding.UTF8, "application/json" );

			HttpResponseMessage resp;

			try
			{
				resp = await client.PostAsync( ServiceUrlFactory.CodeRegistration(), content );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "DB03" );
				resultModel.ErrorMessage = Resources.UnexpectedError;
				return resultModel;
			}

			var responseContent = await resp.GetContentStringAsync();
			if ( !resp.IsSuccessStatusCode )
			{
				var header = resp.Headers;
				if ( header.RetryAfter != null )
				{
					resultModel.BlockedOffset = header.RetryAfter.Delta;
				}

				resultModel.ErrorMessage = resp.StatusCode == HttpStatusCode.NotFound ? Resources.Registration_CodeRegistrationIncorrect : GetValidationErrorMessage( responseContent, true );

				return resultModel;
			}

			var parsingResult = await ParseCodeRegistrationInformation( registrationId, responseContent, "8CB3" );
			if ( parsingResult.HasError )
			{
				await RemoveRegistration( registrationId );
			}

			return parsingResult;
		}

		/// <summary>
		/// Parses a mail or managed-device registration response. Managed-device registrations also
		/// route through here, so the Region is only written when the stored method is Mail. The
		/// shared handling then runs in ParseRegistrationInformation.
		/// </summary>
		private static async Task<WebserviceResult> ParseEmailRegistrationInformation( Guid registrationId, string jsonString, string priradexId )
		{
			var responseJson = JObject.Parse( jsonString );

			var registrationMethod = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId].RegistrationMethod;
			if ( registrationMethod == RegistrationMethod.Mail )
			{
				DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations[registrationId].Region = responseJson.GetValue<string>( "Region" );
			}

			return await ParseRegistrationInformation( registrationId, responseJson, priradexId );
		}

		/// <summary>
		/// Stores the CodeLabel returned for a code registration, then continues with the shared
		/// handling.
		/// </summary>
		private static async Task<WebserviceResult> ParseCodeRegistrationInformation( Guid registrationId, string jsonString, string priradexId )
		{
			var responseJson = JObject.Parse( jsonString );
			DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.CodeRegistrations[registrationId].Label = responseJson.GetValue<string>( "CodeLabel" );

			return await ParseRegistrationInformation( registrationId, responseJson, priradexId );
		}

		/// <summary>
		/// Applies a registration response to the local database. If another registration already
		/// owns a remark group with the returned RemarkGroupId, it returns
		/// RemarkGroupAlreadyRegistered and writes nothing. Otherwise it creates default records
		/// the first time this registration id is seen. It then refreshes the remarks file path,
		/// the file's validity deadline and the service sync time. Guid.Parse throws on a missing
		/// or malformed RemarkGroupId, and the exception is not caught here.
		/// </summary>
		private static async Task<WebserviceResult> ParseRegistrationInformation( Guid registrationId, JObject responseJson, string priradexId )
		{
			var result = new WebserviceResult();

			var remarkGroupId = Guid.Parse( responseJson.GetValue<string>( "RemarkGroupId" ) );

			// RemarkGroups are keyed by registration id while Value.Id holds the remark group id,
			// so this looks for the same remark group under a different registration.
			if ( DatabaseFactory.CurrentDatabase().RemarkGroups.Items.Any( remarkGroup => remarkGroup.Value.Id == remarkGroupId && remarkGroup.Value.RegistrationId != registrationId ) )
			{
				result.HasError = true;
				result.ErrorMessage = Resources.RemarkGroupAlreadyRegistered;
			}
			else
			{
				if ( !DatabaseFactory.CurrentDatabase().RemarkGroups.Items.ContainsKey( registrationId ) )
				{
					await DatabaseFactory.CurrentDatabase().RemarkGroups.Items.AddOrUpdateAsync( registrationId, new RemarkGroup( registrationId, remarkGroupId, string.Empty, string.Empty ), false );
					await DatabaseFactory.CurrentDatabase().WebServiceSettings.Items.AddOrUpdateAsync( registrationId, new WebServiceSetting( registrationId, DateTime.UtcNow, string.Empty, EssentialsFactory.CurrentEssentials().ApplicationVersion ), false );
					await DatabaseFactory.CurrentDatabase().RemarksFiles.Items.AddOrUpdateAsync( registrationId, new RemarksFile( registrationId, string.Empty, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, new Version( 1, 0, 0, 0 ), RemarksFileFlags.Nothing ), false );
					await DatabaseFactory.CurrentDatabase().Categorizations.Settings.AddOrUpdateAsync( registrationId, new CategorizationSetting( registrationId, DateTime.MinValue, DateTime.MinValue ), false );
					await DatabaseFactory.CurrentDatabase().Remarks.Settings.AddOrUpdateAsync( registrationId, new RemarksSettings( registrationId, 14 ), false );
				}



				var remarksFile = responseJson.GetValue<JObject>( "RemarksFile" );
				var remarkFilePath = remarksFile.GetValue<string>( "Path" );
				// A changed path resets the flags so state kept for the previous file does not
				// carry over to the new one.
				if ( DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].FilePath != remarkFilePath )
				{
					DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].Flags = RemarksFileFlags.Nothing;
					DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].FilePath = remarkFilePath;
				}


				// TimeSpan.Parse reads values like "12:00:00" (12 hours) or "2.00:00:00" (2 days).
				// A null or malformed value throws and is logged under the caller's priradexId.
				var fileValidityPeriod = remarksFile.GetValue<string>( "ValidityPeriod" );


				TimeSpan validityTimespan;
				try
				{
					validityTimespan = TimeSpan.Parse( fileValidityPeriod );
				}
				catch ( Exception exc )
				{
					CloudLogger.LogException( exc, priradexId );
					// The fallback is one day: 1 day, 0 hours, 0 minutes, 0 seconds.
					validityTimespan = new TimeSpan( 1, 0, 0, 0 );
				}

				// The deadline is absolute UTC, for example now + 12:00:00 for the value above.
				DatabaseFactory.CurrentDatabase().RemarksFiles.Items[registrationId].ExpiredValidityTimepoint = DateTime.UtcNow.Add( validityTimespan );

				DatabaseFactory.CurrentDatabase().WebServiceSettings.Items[registrationId].LastServiceSynchronizationTimestamp = DateTime.UtcNow;
			}

			return result;
		}

		/// <summary>
		/// Parse a JSON result of regions.
		/// </summary>
		/// <param name="jsonString">the response content of the web service</param>
		private static IEnumerable<Region> ParseRegions( string jsonString )
		{
			// Each element of RemarkGroupRegions yields one Region, with Name taken from its
			// "Region" string and RemarkGroupGuid from its nested RemarkGroup.Id. For example
			// [{"Region":"North","RemarkGroup":{"Id":"<guid>"}}] gives a single Region named
			// North. ToList makes the parsing run inside this call rather than when the caller
			// enumerates the result.
			return JObject.Parse( jsonString ).GetValue<JArray>( "RemarkGroupRegions" )
				.Select( remarkGroupRegion => new { remarkGroupRegionParsed = (JObject)remarkGroupRegion } )
				.Select( e => new { e, remarkGroup = e.remarkGroupRegionParsed.GetValue<JObject>( "RemarkGroup" ) } )
				.Select( e => new { e, remarkGroupId = Guid.Parse( e.remarkGroup.GetValue<string>( "Id" ) ) } )
				.Select( e => new { e, name = e.e.e.remarkGroupRegionParsed.GetValue<string>( "Region" ) } )
				.Select( e => new Region { Name = e.name, RemarkGroupGuid = e.e.remarkGroupId } )
				.ToList();
		}

		/// <summary>
		/// Turns an error response body into a localized message through a chain in which any step
		/// that fails yields UnexpectedError. The chain is: blank input, unparsable JSON or a
		/// missing Message, the generic server text, then an unknown enum name. For example
		/// {"Message":"tokeninvalid"} parses case-insensitively to TokenInvalid and returns
		/// Registration_VerificationCodeIncorrect. A numeric string such as "99" also parses,
		/// becomes an undefined enum value and falls to the default case.
		/// </summary>
		private static string GetValidationErrorMessage( string errorMessage, bool isJsonRawString = false )
		{
			if ( string.IsNullOrWhiteSpace( errorMessage ) )
				return Resources.UnexpectedError;

			string errorKey;
			try
			{
				errorKey = GetErrorKey( errorMessage, isJsonRawString );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "0272" );
				return Resources.UnexpectedError;
			}

			// Checked before Enum.Parse, which would otherwise throw on this text and log an
			// exception for an ordinary generic error.
			if ( errorKey == "An error has occurred." )
				return Resources.UnexpectedError;

			WebServiceErrorMessage error;
			try
			{
				error = (WebServiceErrorMessage)Enum.Parse( typeof( WebServiceErrorMessage ), errorKey, true );
			}
			catch ( Exception exc )
			{
				CloudLogger.LogException( exc, "E379" );
				return Resources.UnexpectedError;
			}

			return GetWebServiceErrorMessage( error );
		}

		/// <summary>
		/// Maps each known error to its resource string; values not listed return UnexpectedError.
		/// </summary>
		private static string GetWebServiceErrorMessage( WebServiceErrorMessage webServiceErrorMessage )
		{
			switch ( webServiceErrorMessage )
			{
				case WebServiceErrorMessage.DeviceNotFound:
					return Resources.RegistrationValidation_DeviceNotFound;
				case WebServiceErrorMessage.DomainNotFound:
					return Resources.RegistrationValidation_DomainNotFound;
				case WebServiceErrorMessage.UserBlocked:
					return Resources.RegistrationValidation_EmailBocked;
				case WebServiceErrorMessage.RemarkgroupNotFound:
					return Resources.Region_Select;
				case WebServiceErrorMessage.TokenInvalid:
					return Resources.Registration_VerificationCodeIncorrect;
				case WebServiceErrorMessage.RecipientUnknown:
					return Resources.Registration_RegistrationCompleteError;
				case WebServiceErrorMessage.CodeInvalid:
					return Resources.Registration_CodeRegistrationIncorrect;
				case WebServiceErrorMessage.MaximumAttemptsReached:
					return Resources.TooManyAttempts + " " + Resources.PleaseTryAgain;
				default:
					return Resources.UnexpectedError;
			}
		}

		/// <summary>
		/// Without isJsonRawString the raw text is the key. Otherwise the text must be a JSON
		/// object, and its Message property is returned, which is null when absent. Both a parse
		/// failure and a null key surface as exceptions in GetValidationErrorMessage, which logs
		/// them and returns UnexpectedError.
		/// </summary>
		private static string GetErrorKey( string errorMessage, bool isJsonRawString = false )
		{
			var errorKey = errorMessage;

			if ( !isJsonRawString ) return errorKey;
			var jsonObject = JObject.Parse( errorMessage );

			errorKey = jsonObject.GetValue<string>( "Message" );

			return errorKey;
		}

		/// <summary>
		/// Builds the "device" property from the stored registration's description and the current
		/// model and operating system. The "id" property carries the registration id only when
		/// includeRegistrationId is true. The registration must be present in
		/// RemarkGroupRegistrations.Items, which is indexed directly.
		/// </summary>
		private static JProperty GetDeviceJsonProperty( Guid registrationId, bool includeRegistrationId )
		{
			var registration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId];
			var id = includeRegistrationId ? new JProperty( "id", registrationId ) : new JProperty( "", "" );
			var device = new JProperty( "device", new JObject
			{
				id,
				new JProperty( "model", DeviceInfo.Instance.GetModel() ),
				new JProperty( "operatingsystem", DeviceInfo.Instance.GetOperatingSystem().ToString() ),
				new JProperty( "description", registration.DeviceDescription )
			} );

			return device;
		}

		/// <summary>
		/// Builds the body {"user":{"email":...},"token":...,"device":{...}} for managed-device
		/// registration. Email and token come from the Mail record (using the verification token)
		/// or the Intune record (using the access token). Any other registration method sends empty
		/// strings for both.
		/// </summary>
		private static JObject GetManagedDeviceRegistrationJsonObject( Guid registrationId, bool includeRegistrationId )
		{
			var registration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId];
			var emailAddress = string.Empty;
			var accessToken = string.Empty;
			if ( registration.RegistrationMethod == RegistrationMethod.Mail )
			{
				var emailRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations[registrationId];
				emailAddress = emailRegistration.EmailAddress;
				accessToken = emailRegistration.VerificationToken;
			}
			else if ( registration.RegistrationMethod == RegistrationMethod.Intune )
			{
				var intuneRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations[registrationId];
				emailAddress = intuneRegistration.EmailAddress;
				accessToken = intuneRegistration.AccessToken;
			}

			var jsonBody = new JObject
			{
				new JProperty( "user", new JObject( new JProperty( "email", emailAddress ) ) ),
				new JProperty( "token", accessToken ),
				GetDeviceJsonProperty( registrationId, includeRegistrationId )
			};
			return jsonBody;
		}

		/// <summary>
		/// Every request method calls this once and wraps the client in using. The user agent and
		/// the device id header are added on top of the factory's client.
		/// </summary>
		private static HttpClient CreateHttpClient( Guid registrationId ) => HttpClientFactory.HttpClient().AddUserAgent().AddDeviceIdHeader( registrationId );
	}
}
