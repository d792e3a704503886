/*
 * Wraps the app's backend HTTP calls: each public method builds a request URI, sends one GET or
 * POST through a fresh RestService client, and returns the result as a model, a bool or a Guid.
 * Two roots are used. Lookup data (streets, house numbers, waste types, appointments, point
 * objects, ticket issues, waste-ABC items) goes to the base class's ServerEndpoint plus UrlRoot.
 * Complaint, device-token and notification calls go to BackendUrlCBM plus UrlRootCBM. Instance
 * refreshes all four static root fields from the settings repository before it returns a new
 * object. Every method except TestServiceAsync takes the caller's CancellationTokenSource and
 * cancels it when the request throws, so later calls that share the source can see the failure.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Abfallkalender.Models;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abfallkalender.Services.Extensions;
using System.Net.Http.Headers;

namespace Abfallkalender.Services
{
    /// <summary>
    /// Every method follows the same shape: create a RestService, send one request, turn any
    /// exception into null or false, and dispose the client in finally. Because of this, a caller
    /// can tell success from failure only through the return value and the state of its token
    /// source.
    /// </summary>
    public class WebServices : CommonWebServices
    {
        /// <summary>
        /// Root of the lookup endpoints. It is static and shared by all instances, and every read
        /// of Instance overwrites it with the settings value.
        /// </summary>
        public static string BackendUrl = "https://waste-calendar-backend.example/";
        /// <summary>
        /// Path segment placed between the lookup endpoint root and "/Webservice/..." in every
        /// lookup URI.
        /// </summary>
        public static string UrlRoot = "TorsatraAbfallkalenderBrivotec";

        /// <summary>
        /// Root of the complaint, device-token and notification endpoints. The methods that use it
        /// read this static field directly, not the base endpoint, so its value is whatever the
        /// last read of Instance stored.
        /// </summary>
        public static string BackendUrlCBM = "http://192.168.11.113/";
        /// <summary>
        /// Path segment placed between BackendUrlCBM and "/Main/..." in every complaint, token and
        /// notification URI.
        /// </summary>
        public static string UrlRootCBM = "TorsatraAbfallkalenderNotificationWebservice";
        /// <summary>
        /// The endpoint is passed to the base class, and the lookup methods build their URIs from
        /// the base's ServerEndpoint.
        /// </summary>
        public WebServices(string serverEndPoint) : base(serverEndPoint)
        {
        }


        /// <summary>
        /// Each read does real work: it copies four settings into the shared static fields and then
        /// builds a new instance. Callers therefore get current settings every time, but any
        /// instance they already hold also sees the new UrlRoot and CBM roots, because those are
        /// static.
        /// </summary>
        public static WebServices Instance
        {
            get
            {
                // Settings are read on every access, so a changed server endpoint in settings
                // takes effect on the next use of Instance without a restart.
                BackendUrl = App.DataService.SettingsRepository.ServerEndPoint;
                UrlRoot = App.DataService.SettingsRepository.UrlRoot;

                BackendUrlCBM = App.DataService.SettingsRepository.ServerEndPointCBM;
                UrlRootCBM = App.DataService.SettingsRepository.UrlRootCBM;
                // The new object's endpoint is the settings value just stored in BackendUrl, so
                // both views of the lookup root agree right after this call.
                return (new WebServices(BackendUrl));
            }
        }

        /// <summary>
        /// Reachability probe that requests the street list and throws the body away. It returns
        /// true only when the GET completes without throwing; no token source is involved, so a
        /// failure here cancels nothing else.
        /// </summary>
        public async Task<bool> TestServiceAsync()
        {
            bool retVal = true;
            // Each call owns its own RestService, so no client or pending request is shared
            // between concurrent calls.
            RestService service = new RestService();

            try
            {

                // Same endpoint as GetStreetsAsync, so a true result also means the street lookup
                // is reachable.
                var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllStreets");
                // The 40 and MaxResponseContentBuffer arguments are passed unchanged by every
                // method in this class.
                var response = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<object>();

            }
            catch (TimeoutException ex)
            {
                // Timeouts, cancellations and all other exceptions are treated alike: the probe
                // simply reports false.
                retVal = false;

            }
            catch (System.OperationCanceledException ex)
            {
                retVal = false;

            }
            catch (Exception ex)
            {
                retVal = false;

            }
            finally
            {
                // Runs on success and after every catch, so the client never outlives the call.
                service.Client.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Returns the street list, or null when the request throws. On failure it also cancels the
        /// caller's tokenSource, so other operations that share that source stop as well.
        /// </summary>
        public async Task<IEnumerable<AddressName>> GetStreetsAsync(CancellationTokenSource tokenSource)
        {
            IEnumerable<AddressName> model;

            RestService service = new RestService();
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllStreets");
            try
            {
                // Get<T> yields the response as the requested model type; whatever it returns,
                // including null, is passed to the caller.
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<AddressName>>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                // Outstanding requests on this client are cancelled first, then the shared token
                // source is signalled. Later calls that check IsCancellationRequested will then
                // skip their requests.
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }

            catch (Exception ex)
            {
                // The general catch comes last so that the more specific timeout and cancellation
                // handlers match first; all three have the same effect.
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            // A null result stands for both a failed request and a null response, so callers
            // cannot tell the two apart.
            return model;
        }

        /// <summary>
        /// The street name goes into the query string escaped, so characters such as '&' stay part
        /// of it.
        /// </summary>
        public async Task<IEnumerable<HouseNumbers>> GetHouseNumbersByStreetNameAsync(string streetName, CancellationTokenSource tokenSource)
        {
            IEnumerable<HouseNumbers> model;
            RestService service = new RestService();
            // Worked example: a street name of "Main & Side" is sent as "Main%20%26%20Side", so
            // the server reads one parameter and not a split one.
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetHouseNumbersByStreetName?streetName=" + Uri.EscapeDataString(streetName));
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<HouseNumbers>>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        /// <summary>
        /// Returns the waste types for the whole service area. The empty list assigned at the start
        /// is always replaced: by Get's result on success, or by null when an exception is caught.
        /// </summary>
        public async Task<List<WasteType>> GetWasteTypesAsync(CancellationTokenSource tokenSource)
        {
            List<WasteType> model = new List<WasteType>();
            RestService service = new RestService();
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllWasteTypes");
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<List<WasteType>>();

            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        /// <summary>
        /// Requests appointments for an address range. Only the street name and the start extra are
        /// escaped; houseNumberStart, houseNumberEnd and houseNumberEndExtra are inserted as given,
        /// so they must already be URI-safe.
        /// </summary>
        public async Task<List<Appointment>> KRGetEmptyingsByStreetNameAndNumberAsync(string streetName, string houseNumberStart, string houseNumberExtra, string houseNumberEnd, string houseNumberEndExtra, CancellationTokenSource tokenSource)
        {
            RestService service = new RestService();
            // A null extra becomes an empty string, so the query always carries
            // houseNumberStartExtra with an empty value, and escaping it does not throw.
            if (houseNumberExtra == null)
            {
                houseNumberExtra = "";
            }
            // Worked example: with street "A St", start "12", extra "b", end "14" and end extra
            // null, the query ends
            // "streetName=A%20St&houseNumberStart=12&houseNumberStartExtra=b&houseNumberEnd=14&houseNumberEndExtra=".
            // A null string concatenates as empty.
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetEmptyingsByStreetNameAndNumber?streetName=" + Uri.EscapeDataString(streetName) + "&houseNumberStart=" + houseNumberStart + "&houseNumberStartExtra=" + Uri.EscapeDataString(houseNumberExtra) + "&houseNumberEnd=" + houseNumberEnd + "&houseNumberEndExtra=" + houseNumberEndExtra);
            try
            {
                // The result is returned from inside the try block; the finally clause still
                // disposes the client before the task completes.
                return await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<List<Appointment>>();
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                // Each failure path returns null directly after cancelling the shared token
                // source.
                return null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                return null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                return null;
            }
            finally
            {
                service.Client.Dispose();
            }
        }

        /// <summary>
        /// Requests appointments for a single house. The response is read as a JSON object whose
        /// property values hold items, and the first item of each property becomes one appointment.
        /// The result is an empty list when the object has no properties, and null on any failure,
        /// including a response that is not a JSON object.
        /// </summary>
        public async Task<List<Appointment>> GetEmptyingsByStreetNameAndNumberAsync(string streetName, string houseNumberStart, string houseNumberExtra, CancellationTokenSource tokenSource)
        {

            // Starts as an empty list so that a response with no usable properties returns empty
            // rather than null.
            List<Appointment> result = new List<Appointment>();
            RestService service = new RestService();
            if (houseNumberExtra == null)
            {
                houseNumberExtra = "";
            }
            // The end-of-range parameters are sent with empty values, so the server receives a
            // single-number query.
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetEmptyingsByStreetNameAndNumber?streetName=" + Uri.EscapeDataString(streetName) + "&houseNumberStart=" + houseNumberStart + "&houseNumberStartExtra=" + Uri.EscapeDataString(houseNumberExtra) + "&houseNumberEnd=&houseNumberEndExtra=");
            try
            {
                // The body is fetched untyped, because its shape is parsed by hand below.
                var dataReturn = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<object>();


                // The body is serialized back to text and parsed again. If the top level is an
                // array, the cast throws and the general catch turns it into null; a null body
                // throws on ToString and ends the same way.
                JObject json = (JObject)JsonConvert.DeserializeObject(dataReturn.ToString());

                // Worked example: {"x":[A,B],"y":[C]} yields [A, C]. Only the first entry of each
                // property is used, and later entries such as B are dropped.
                foreach (var property in json)
                {
                    //this is one item
                    JToken appointmentToken = property.Value.FirstOrDefault();

                    // A property value with no children gives null and is skipped, so the
                    // appointments already collected are kept.
                    if (appointmentToken == null) continue;
                    // Converts the token with Json.NET's default serializer settings into an
                    // Appointment.
                    Appointment appointment = appointmentToken.ToObject<Appointment>();

                    result.Add(appointment);

                }

            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                result = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                result = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                // A failure after some appointments were added still returns null; the partial
                // list is discarded.
                result = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns upcoming appointments for an address. It uses the same query shape and escaping
        /// rules as KRGetEmptyingsByStreetNameAndNumberAsync, but a different endpoint.
        /// </summary>
        public async Task<IEnumerable<NextAppointment>> GetNextEmptyingsFromLocationAsync(string streetName, string houseNumberStart, string houseNumberExtra, string houseNumberEnd, string houseNumberEndExtra, CancellationTokenSource tokenSource)
        {
            RestService service = new RestService();
            // A null start extra becomes empty so that EscapeDataString, which rejects null, does
            // not throw.
            if (houseNumberExtra == null)
            {
                houseNumberExtra = "";
            }
            IEnumerable<NextAppointment> model;

            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetNextEmptyingsFromLocation?streetName=" + Uri.EscapeDataString(streetName) + "&houseNumberStart=" + houseNumberStart + "&houseNumberStartExtra=" + Uri.EscapeDataString(houseNumberExtra) + "&houseNumberEnd=" + houseNumberEnd + "&houseNumberEndExtra=" + houseNumberEndExtra);
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<NextAppointment>>();
                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        /// <summary>
        /// Fetches every point-object type. It takes no input, and failure yields null and cancels
        /// the shared token source.
        /// </summary>
        public async Task<IEnumerable<ObjectType>> GetAllPointObjectTypesAsync(CancellationTokenSource tokenSource)
        {
            IEnumerable<ObjectType> model;
            RestService service = new RestService();
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllPointObjectTypes");
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<ObjectType>>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                model = null;

            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();
                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        /// <summary>
        /// Fetches every point object in one request. The whole list is buffered within
        /// MaxResponseContentBuffer.
        /// </summary>
        public async Task<IEnumerable<PointObject>> GetAllPointObjectsAsync(CancellationTokenSource tokenSource)
        {
            IEnumerable<PointObject> model;
            RestService service = new RestService();
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllPointObjects");
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<PointObject>>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        /// <summary>
        /// Fetches the ticket issues offered for complaints. Its results pair with
        /// InsertComplainWithIssueFromAppAsync, which posts to the other backend root.
        /// </summary>
        public async Task<IEnumerable<TicketIssue>> GetAllCrmTicketIssuesAsync(CancellationTokenSource tokenSource)
        {
            IEnumerable<TicketIssue> model;
            RestService service = new RestService();
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllCrmTicketIssues");
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<TicketIssue>>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        /// <summary>
        /// Returns the waste types available at an address. The query string is built exactly like
        /// the other address methods, with only the street name and the start extra escaped.
        /// </summary>
        public async Task<List<WasteType>> GetAllWasteTypesFromLocationAsync(string streetName, string houseNumberStart, string houseNumberExtra, string houseNumberEnd, string houseNumberEndExtra, CancellationTokenSource tokenSource)
        {

            RestService service = new RestService();
            if (houseNumberExtra == null)
            {
                houseNumberExtra = "";
            }
            List<WasteType> model;

            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllWasteTypesFromLocation?streetName=" + Uri.EscapeDataString(streetName) + "&houseNumberStart=" + houseNumberStart + "&houseNumberStartExtra=" + Uri.EscapeDataString(houseNumberExtra) + "&houseNumberEnd=" + houseNumberEnd + "&houseNumberEndExtra=" + houseNumberEndExtra);
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<List<WasteType>>();
                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }


        /// <summary>
        /// Fetches the full list of items from the GetAllWasteAbcTypes endpoint. An item's detail
        /// comes from GetABCTypeByIdAsync.
        /// </summary>
        public async Task<IEnumerable<Item>> GetAllABCAsync(CancellationTokenSource tokenSource)
        {
            IEnumerable<Item> model;
            RestService service = new RestService();
            var uri = new System.Uri(ServerEndpoint + UrlRoot + "/Webservice/GetAllWasteAbcTypes");
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<IEnumerable<Item>>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }

        public async Task<CurrentWasteAbcTypeViewModel> GetABCTypeByIdAsync(int ID, CancellationTokenSource tokenSource)
        {
            RestService service = new RestService();
            CurrentWasteAbcTypeViewModel model;
            // Worked example: ID 7 gives a URI ending
            // "/Webservice/GetWasteAbcTypeById?wasteAbcTypeId=7".
            var uri = new System.Uri(string.Format("{0}{1}{2}{3}{4}", ServerEndpoint, UrlRoot, "/Webservice/GetWasteAbcTypeById?wasteAbcTypeId=", ID, ""));
            try
            {
                model = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<CurrentWasteAbcTypeViewModel>();

                if (model == null)
                {
                    model = null;
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                model = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return model;
        }
        /// <summary>
        /// Posts a complaint to the CBM root and returns the server's bool. It returns false
        /// without any request when the token source is already cancelled, so a failure earlier in
        /// the caller's sequence stops this write.
        /// </summary>
        public async Task<bool> InsertComplainWithIssueFromAppAsync(InsertComplainWithIssueFromAppModel model, CancellationTokenSource tokenSource)
        {

            bool result = false;
            RestService service = new RestService();
            // Built from the static CBM fields, so Instance must have been read after settings
            // were loaded for this to target the configured host.
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/InsertComplainWithIssueFromApp");
            try
            {
                // Unlike the lookup methods, all CBM methods check cancellation before sending. A
                // source cancelled by an earlier failed call therefore suppresses the request.
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<bool>(model);
                }
                else
                {
                    // The source is already cancelled here, so this Cancel changes nothing; result
                    // stays false.
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;

            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Registers a device token with its model and returns the Guid from the server. It returns
        /// null on failure or when the token source was already cancelled.
        /// </summary>
        public async Task<System.Guid?> InsertDeviceTokenFromAppAsync(InsertDeviceTokenAppModel model, CancellationTokenSource tokenSource)
        {

            Guid? result = null;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/InsertDeviceTokenFromApp");
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    // Guid? lets a null response body come back as null rather than throwing.
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<Guid?>(model);
                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Same contract as InsertDeviceTokenFromAppAsync, but sent to the multi-address endpoint.
        /// </summary>
        public async Task<System.Guid?> InsertDeviceTokenFromAppMultiAddressesAsync(InsertDeviceTokenAppModel model, CancellationTokenSource tokenSource)
        {

            Guid? result = null;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/InsertDeviceTokenFromAppMultiAddress");
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<Guid?>(model);
                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;


            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Posts generic user data and returns the server's bool. False also results from an
        /// exception or from a token source that was already cancelled.
        /// </summary>
        public async Task<bool> UpdateUserDataGenericAsync(UpdateDeviceTokenGenericModel model, CancellationTokenSource tokenSource)
        {


            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/UpdateUserDataGeneric");
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<bool>(model);
                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;


            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }
        /// <summary>
        /// Posts a device-token update and returns the server's bool. It follows the same
        /// cancel-check-then-post pattern as the other CBM writes.
        /// </summary>
        public async Task<bool> UpdateDeviceTokenAsync(UpdateDeviceTokenModel model, CancellationTokenSource tokenSource)
        {
            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/UpdateDeviceToken");
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<bool>(model);
                }
                else
                {
                    tokenSource.Cancel();
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Same as UpdateDeviceTokenAsync, sent to the multi-address endpoint with the same model
        /// type.
        /// </summary>
        public async Task<bool> UpdateDeviceTokenMultiAddressAsync(UpdateDeviceTokenModel model, CancellationTokenSource tokenSource)
        {


            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/UpdateDeviceTokenMultiAddress");
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<bool>(model);
                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;


            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Looks up a device-token record by user id with a GET. The id is inserted unescaped, and
        /// the result is null on failure or when the token source was already cancelled.
        /// </summary>
        public async Task<GenericDeviceToken> GetGenericDeviceTokenFromUniqueIdAsync(string uniqueUserId, CancellationTokenSource tokenSource)
        {
            GenericDeviceToken result = null;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/GetGenericDeviceTokenFromUniqueId?uniqueUserId=" + uniqueUserId);
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<GenericDeviceToken>();

                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;


            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = null;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Deletion is sent as a GET with the user id in the query, and the returned bool is the
        /// server's own answer.
        /// </summary>
        public async Task<bool> DeleteTokenByUniqueUserIdAsync(string uniqueUserId, CancellationTokenSource tokenSource)
        {
            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/DeleteTokenByUniqueUserId?uniqueUserId=" + uniqueUserId);
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<bool>();

                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;


            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Posts the same model type that InsertDeviceTokenFromAppAsync uses, so the caller can
        /// send the same address data to undo an earlier registration.
        /// </summary>
        public async Task<bool> DeleteTokenLocationsByTokenAndAddressMultiAddressAsync( InsertDeviceTokenAppModel model, CancellationTokenSource tokenSource)
        {
            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/DeleteTokenLocationsByTokenAndAddressMultiAddress");
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Post<bool>(model);

                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;


            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Removes every address linked to a device token. The token goes into the query string
        /// unescaped, and the server's bool is returned.
        /// </summary>
        public async Task<bool> DeleteAllTokenLocationsByTokenMultiAddressAsync( string DeviceToken, CancellationTokenSource tokenSource)
        {
            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/DeleteAllTokenLocationsByTokenMultiAddress?DeviceToken=" + DeviceToken);
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<bool>();

                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;

            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Sends the user id to RegisterToken by GET and returns the server's bool, or false on
        /// failure or earlier cancellation.
        /// </summary>
        public async Task<bool> RegisterTokenAsync(string uniqueUserId, CancellationTokenSource tokenSource)
        {
            bool result = false;
            RestService service = new RestService();
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/RegisterToken?uniqueUserId=" + uniqueUserId);
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    result = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<bool>();
                }
                else
                {
                    tokenSource.Cancel();

                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Sends a test push for the given token, message and app id in the query string; the
        /// message is escaped.
        /// </summary>
        public async Task<bool> TestSendNotificationAsync(string DeviceToken, string Message, string AppId, CancellationTokenSource tokenSource)
        {
            bool result = false;
            RestService service = new RestService();
            // Worked example: a message of "Hi there" is sent as "Message=Hi%20there". DeviceToken
            // and AppId are inserted as given.
            var uri = new System.Uri(BackendUrlCBM + UrlRootCBM + "/Main/SendOneTESTNotificationsMultiAddresses?DeviceToken=" + DeviceToken + "&Message=" + Uri.EscapeDataString(Message) + "&AppId=" + AppId);
            try
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    var dataContent = await service.CreateClient(uri, 40, MaxResponseContentBuffer).Get<bool>();
                    // Success means only that the GET completed without throwing. A false body
                    // from the server still gives true here, because dataContent is never read.
                    result = true;

                }
                else
                {
                    tokenSource.Cancel();
                }
            }
            catch (TimeoutException)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;

            }
            catch (System.OperationCanceledException ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            catch (Exception ex)
            {
                service.Client.CancelPendingRequests();
                tokenSource.Cancel();

                result = false;
            }
            finally
            {
                service.Client.Dispose();
            }
            // False covers three cases: the request threw, the token source was cancelled
            // beforehand, or (see above) nothing else, since a completed call always returns true.
            return result;
        }
    }
}
