/*
 * Talks to the school's web API for the data-collection screens. It reads consent documents and
 * records consent, fetches lookup tables, configuration, user-defined fields, contacts and
 * personal details, and posts edited data back. Shared state comes from the static Settings
 * (selected school and student JSON, userID, IsPrivateSchool), and nearly every call first awaits
 * DataAccess.GetToken for a bearer token. Requests go either through DataAccess helper methods or
 * through a RestClient on the school's base URL, whose callback is bridged into a
 * TaskCompletionSource. Most methods log and swallow exceptions, answering null or false instead.
 * User-defined fields make a round trip: GetUDFs turns stored string values into editable state,
 * and ConstructUDFInstances turns that state back into strings for SaveUDFs.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.DataCollection;
using RestSharp;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;

namespace BrabeBex.DataAccess
{
    /// <summary>
    /// Holds no fields, so instances can be created freely. Everything a call needs comes from its
    /// parameters, from Settings and from the DataAccess, Constant and LogHelper helpers.
    /// </summary>
    public class DataCollectionDataAccess
    {
        /// <summary>
        /// Fetches the consent documents for the selected school. A successful response gives the
        /// deserialized list, and an empty JSON array gives an empty list. A non-success status and
        /// any exception both give null, so a caller cannot tell a server failure from a thrown
        /// error.
        /// </summary>
        public async Task<List<DataConsentDocuments>> GetDataConsentDocuments()
        {
            try
            {
                // Settings.SelectedSchoolDetails holds the chosen school as JSON. Its SchoolID
                // picks the base URL and, for private schools, fills the SchoolID header. If no
                // school is stored, deserialization or the SchoolID access throws, and the catch
                // returns null.
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var token = await DataAccess.GetToken();
                // The base URL is looked up per school, so a new client is built on every call for
                // whichever school is currently selected.
                var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);

                // This ExecuteAsync overload reports through a callback rather than a task. The
                // callback completes this TaskCompletionSource and the method awaits its Task;
                // SetResult is called once per request.
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var request = new RestRequest(Constant.GET_DATA_COSENT_DOCUMENTS, Method.GET);
                // The ContactID header repeats Settings.userID, as it does on every request this
                // class builds itself with RestClient.
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                // The request also carries ProxyType "mcas" and the school's ID only when
                // Settings.IsPrivateSchool is set. Each method here that builds its own request
                // adds the same pair under the same test.
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                // The callback receives the response whether or not the call succeeded, so failure
                // shows up in IsSuccessful rather than as an exception at the await below.
                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                // Logging happens before the success check, so failed responses are recorded too;
                // every call in this class passes false here.
                LogHelper.LogWebServiceResponse(restResponse, false);
                // IsSuccessful needs a completed transport and a 2xx status. Anything else, such
                // as a 401 status, falls through to return null.
                if (restResponse.IsSuccessful)
                {
                    // The content is parsed as a JSON array of documents. A body of literally null
                    // gives a null list, and a body that is not valid JSON throws and is caught
                    // below.
                    var JobList = JsonConvert.DeserializeObject<List<DataConsentDocuments>>(restResponse.Content);
                    return JobList;
                }
                return null;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetDataConsentDocuments failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches a list of integers for the current user, using the same base URL and headers as
        /// GetDataConsentDocuments. Null again means either a non-success status or an exception.
        /// </summary>
        public async Task<List<int>> GetUserDocumentConsent()
        {
            try
            {
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var token = await DataAccess.GetToken();
                var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                // The user ID is appended directly to the path constant, so any separator has to
                // be part of the constant itself; a user ID of 42 gives the constant followed by
                // 42.
                var request = new RestRequest(Constant.GET_USER_DOCUMENT_CONSENT + Settings.userID, Method.GET);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                LogHelper.LogWebServiceResponse(restResponse, false);
                if (restResponse.IsSuccessful)
                {
                    // Expects a bare JSON array of numbers such as [3,7]. Any other shape makes
                    // DeserializeObject throw, which is logged and turned into null.
                    var JobList = JsonConvert.DeserializeObject<List<int>>(restResponse.Content);
                    return JobList;
                }
                return null;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetUserDocumentConsent failed!");
                return null;
            }
        }


        /// <summary>
        /// Records one consent and returns whether the server accepted it. Convert.ToInt32 throws
        /// on a non-numeric userID, and that is caught, logged and gives false.
        /// </summary>
        public async Task<bool> SaveUserDocumentConsent(string documentID)
        {
            // The token is fetched before the school details here, but the outcome is the same as
            // in the GET methods: a failure in either step lands in the catch and returns false.
            try
            {
                var token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);

                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                // Serialized as {"ContactID": 42, "DataConsentDocumentID": documentID}. The
                // contact goes as a number, while the document ID is passed through as the string
                // the caller gave.
                var body = new
                {
                    ContactID = Convert.ToInt32(Settings.userID),
                    DataConsentDocumentID = documentID
                };
                var request = new RestRequest(Constant.SAVE_DATA_CONSENT, Method.POST);
                // This POST declares JSON because it carries a body, unlike the GETs above, which
                // send form-urlencoded.
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                // RequestFormat is set to Json before AddBody because AddBody picks its serializer
                // from the request's format at the moment it is called.
                request.RequestFormat = DataFormat.Json;
                request.AddBody(body);

                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                LogHelper.LogWebServiceResponse(restResponse, false);
                // Only the HTTP outcome is reported. The response body is not read, so true means
                // the server returned a 2xx status.
                return restResponse.IsSuccessful;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SaveUserDocumentConsent failed!");
                return false;
            }
        }

        /// <summary>
        /// Reads the prefix lookup through the shared DataAccess helper, whose result is treated as
        /// a JSON object with the rows under a "Table" key. If "Table" is absent, GetValue returns
        /// null and contact.ToString() throws, so the method logs and returns null.
        /// </summary>
        public async Task<List<Prefixes>> GetPrefixes()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                // The same helper, with the same empty last argument, serves every lookup below
                // that reads a "Table" key; only the path constant differs.
                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_PREFIXES, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                // contact.ToString() turns the Table token back into JSON text so JsonConvert can
                // bind it to the typed list; an empty array becomes an empty list.
                List<Prefixes> prefixList = JsonConvert.DeserializeObject<List<Prefixes>>(contact.ToString());
                return prefixList;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetPrefixes failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches the school list the same way as GetPrefixes, reading rows from "Table"; this
        /// method itself reads nothing from Settings.
        /// </summary>
        public async Task<List<SchoolLookupModel>> GetSchools()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_SCHOOLS, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                var schoolList = contact.ToString();
                return JsonConvert.DeserializeObject<List<SchoolLookupModel>>(schoolList);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetSchools failed!");
                return null;
            }
        }

        /// <summary>
        /// Same "Table" pattern as GetPrefixes, binding rows to FormsOfWrittenContact. A missing
        /// key or malformed rows give null rather than an empty list.
        /// </summary>
        public async Task<List<FormsOfWrittenContact>> GetWrittenFormOfConsent()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_FORMS_OF_WRITTEN_CONSENT, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                List<FormsOfWrittenContact> writtenContact = JsonConvert.DeserializeObject<List<FormsOfWrittenContact>>(contact.ToString());
                return writtenContact;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetWrittenFormOfConsent failed!");
                return null;
            }
        }

        /// <summary>
        /// Same "Table" pattern, for telephone types. Callers get null on any failure, so they
        /// should check before binding the list.
        /// </summary>
        public async Task<List<TelephoneTypes>> GetTelephoneTypes()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_TELEPHONE_TYPES, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                List<TelephoneTypes> telephone = JsonConvert.DeserializeObject<List<TelephoneTypes>>(contact.ToString());
                return telephone;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetTelephoneTypes failed!");
                return null;
            }
        }

        /// <summary>
        /// Same "Table" pattern, for email types, with null on any failure.
        /// </summary>
        public async Task<List<EmailTypes>> GetEmailTypes()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_EMAIL_TYPES, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                List<EmailTypes> email = JsonConvert.DeserializeObject<List<EmailTypes>>(contact.ToString());
                return email;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetEmailTypes failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches all student lookup lists in one response, where each list sits under its own
        /// top-level key instead of under "Table". The nine keys are read in turn into one
        /// StudentDataDetails. A single missing key throws at its ToString call and discards every
        /// list already read, so the caller gets null, never a partly filled object.
        /// </summary>
        public async Task<StudentDataDetails> GetStudentLookUp()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_STUDENT_LOOKUP, token1, "");
                JObject joResponse = response;
                StudentDataDetails studentData = new StudentDataDetails();
                // Each step reuses the contact variable: look up the key, turn it back into text,
                // bind it to the typed list and store it on studentData.
                JToken contact = joResponse.GetValue("CountryOfBirth");
                List<CountryOfBirth> countryOfBirth = JsonConvert.DeserializeObject<List<CountryOfBirth>>(contact.ToString());
                studentData.CountryOfBirth = countryOfBirth;

                contact = joResponse.GetValue("Languages");
                List<Languages> languages = JsonConvert.DeserializeObject<List<Languages>>(contact.ToString());
                studentData.Languages = languages;

                contact = joResponse.GetValue("LanguageTypes");
                List<LanguageTypes> languageTypes = JsonConvert.DeserializeObject<List<LanguageTypes>>(contact.ToString());
                studentData.LanguageTypes = languageTypes;

                contact = joResponse.GetValue("ReligiousAffiliations");
                List<ReligiousAffiliations> religiousAffiliations = JsonConvert.DeserializeObject<List<ReligiousAffiliations>>(contact.ToString());
                studentData.ReligiousAffiliations = religiousAffiliations;

                contact = joResponse.GetValue("Ethnicities");
                List<Ethnicities> ethnicities = JsonConvert.DeserializeObject<List<Ethnicities>>(contact.ToString());
                studentData.Ethnicities = ethnicities;

                contact = joResponse.GetValue("RefugeeAsylumSeekerTypes");
                List<RefugeeAsylumSeekerTypes> refugeeTypes = JsonConvert.DeserializeObject<List<RefugeeAsylumSeekerTypes>>(contact.ToString());
                studentData.RefugeeAsylumSeekerTypes = refugeeTypes;

                contact = joResponse.GetValue("GypsyCodes");
                List<GypsyCodes> gypsyCodes = JsonConvert.DeserializeObject<List<GypsyCodes>>(contact.ToString());
                studentData.GypsyCodes = gypsyCodes;

                contact = joResponse.GetValue("Nationalities");
                List<Nationalities> nationalities = JsonConvert.DeserializeObject<List<Nationalities>>(contact.ToString());
                studentData.Nationalities = nationalities;

                contact = joResponse.GetValue("ServiceChildrenInEducation");
                List<ServiceChildrenInEducation> serviceTypes = JsonConvert.DeserializeObject<List<ServiceChildrenInEducation>>(contact.ToString());
                studentData.ServiceChildrenInEducation = serviceTypes;

                // Reaching this line means all nine keys were present. A key whose value is an
                // empty array still yields an empty list here.
                return studentData;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetStudentLookUp failed!");
                return null;
            }
        }

        /// <summary>
        /// Same multi-key pattern as GetStudentLookUp, for six medical lookup lists. The
        /// StudentMedical object is created before the request but is returned only when all six
        /// keys were bound.
        /// </summary>
        public async Task<StudentMedical> GetStudentMedicalDetails()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;
                StudentMedical medical = new StudentMedical();
                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_STUDENT_MEDICAL, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("BloodGroups");
                medical.BloodGroup = JsonConvert.DeserializeObject<List<BloodGroup>>(contact.ToString());

                contact = joResponse.GetValue("ParamedicalSupportTypes");
                medical.ParamedicalSupportTypes = JsonConvert.DeserializeObject<List<ParamedicalSupportTypes>>(contact.ToString());

                contact = joResponse.GetValue("Surgeries");
                medical.Surgeries = JsonConvert.DeserializeObject<List<Surgeries>>(contact.ToString());

                contact = joResponse.GetValue("MedicalConditionTypes");
                medical.MedicalConditionTypes = JsonConvert.DeserializeObject<List<MedicalConditionTypes>>(contact.ToString());

                contact = joResponse.GetValue("MedicalConditions");
                medical.MedicalConditions = JsonConvert.DeserializeObject<List<MedicalConditions>>(contact.ToString());

                contact = joResponse.GetValue("Disabilities");
                medical.Disabilities = JsonConvert.DeserializeObject<List<Disabilities>>(contact.ToString());
             
                return medical;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetStudentMedicalDetails failed!");
                return null;
            }
        }

        /// <summary>
        /// Same "Table" pattern, for address types.
        /// </summary>
        public async Task<List<AddressTypes>> GetAddressTypes()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_ADDRESS_TYPES, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                List<AddressTypes> address = JsonConvert.DeserializeObject<List<AddressTypes>>(contact.ToString());
                return address;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetAddressTypes failed!");
                return null;
            }
        }

        /// <summary>
        /// Looks up addresses for a post code. Unlike the other lookups, it calls a different
        /// DataAccess helper, walks the result by index and parses each element with
        /// Address.ParseToken. A null result gives an empty list, while an exception inside the try
        /// gives null, so an empty list and null mean different things to the caller.
        /// </summary>
        public async Task<List<Address>> GetPostCodeAddress(string postCode)
        {
            var token = await DataAccess.GetToken();
            string token1 = token;

            try
            {
                var addressesList = new List<Address>();
                var response =await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterForSecurityQuestion(Constant.GET_POSTCODE_ADDRESS+postCode, token1);
                var jResponse = response;
                // A null response leaves addressesList empty rather than null. Otherwise each of
                // the Count elements becomes one Address, in server order.
                if (jResponse != null)
                {
                    for (var i = 0; i < jResponse.Count; i++)
                    {
                        var address = new Address();
                        address.ParseToken(jResponse[i]);
                        addressesList.Add(address);
                    }
                }
                return addressesList;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetPostCodeAddress failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches special-needs data for the student stored in
        /// Settings.SelectedStudentInformation, whose studentID is appended to the path. Rows under
        /// "Table" are read as provisions and rows under "Table1" as needs, both into one
        /// StudentSEN.
        /// </summary>
        public async Task<StudentSEN> GetStudentSEN()
        {
            try
            {
                var token = await DataAccess.GetToken();
                string token1 = token;
                var studentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_STUDENT_SEN + studentInfo.studentID, token1, "");
                JObject joResponse = response;
                StudentSEN studentSEN = new StudentSEN();
                JToken contact = joResponse.GetValue("Table");
                foreach (var pro in contact)
                {
                    var items = new StudentProvisions();
                    // Integer and text fields go through Common.CheckNullValueForInt and
                    // CheckNullValueForString, while the three date fields are read directly with
                    // SelectToken as strings, without those helpers.
                    items.StudentID = Common.CheckNullValueForInt(pro, "StudentID");
                    items.Provision = Common.CheckNullValueForString(pro, "Provision");
                    items.StartDate = pro.SelectToken("StartDate").Value<string>();
                    items.EndDate = pro.SelectToken("EndDate").Value<string>();
                    items.ReviewDate = pro.SelectToken("ReviewDate").Value<string>();
                    studentSEN.Provisions = items;
                }
                // An absent "Table1" key makes contact null and the foreach throw, so the whole
                // result becomes null even when provisions were read.
                contact = joResponse.GetValue("Table1");
                foreach (var need in contact)
                {
                    var items = new StudentNeeds();
                    items.StudentID = Common.CheckNullValueForInt(need, "StudentID");
                    items.TypeOfNeed = Common.CheckNullValueForString(need, "TypeOfNeed");
                    items.Priority = Common.CheckNullValueForInt(need, "Priority");
                    items.NeedNote = Common.CheckNullValueForString(need, "NeedNote");
                    items.StartDate = need.SelectToken("StartDate").Value<string>();
                    items.EndDate = need.SelectToken("EndDate").Value<string>();
                    studentSEN.Needs = items;
                }
                return studentSEN;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetStudentSEN failed!");
                return null;
            }
        }

        /// <summary>
        /// Same "Table" pattern, for relationship types.
        /// </summary>
        public async Task<List<RelationshipType>> GetRelationshipTypes()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_RELATIONSHIP_TYPES, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Table");
                List<RelationshipType> address = JsonConvert.DeserializeObject<List<RelationshipType>>(contact.ToString());
                return address;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetRelationshipTypes failed!");
                return null;
            }
        }

        /// <summary>
        /// Reads the user details through the helper that returns raw text, deserializing the whole
        /// body rather than a "Table" key.
        /// </summary>
        public async Task<UserDetails> GetUSerDetails()
        {
            try
            {
                // This is the only call in this class that passes true to GetToken; every other
                // method uses the parameterless form.
                var token = await DataAccess.GetToken(true);
                var token1 = token;

                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(Constant.USERDETAILS, token1, "");
              
                return JsonConvert.DeserializeObject<UserDetails>(response);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetUSerDetails failed!");
                return null;
            }
        }

        /// <summary>
        /// Loads the data-collection configuration whose flags SavePersonalData and
        /// SaveAdditionalContactPersonalData read. The school lookup, base URL and client are set
        /// up before the try, so a failure there surfaces to the caller as an exception instead of
        /// null.
        /// </summary>
        public async Task<DataCollectionConfiguration> GetConfigurations()
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var client = new RestClient(baseUrl);
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            DataCollectionConfiguration _configuration = new DataCollectionConfiguration();
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;
                var request = new RestRequest("/api/v1/mcas/configurations/", Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token1);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                LogHelper.LogWebServiceResponse(restResponse, false);
                // The content is parsed whether or not the call succeeded, so an error body that
                // is still a JSON object is handed to Parse. A non-JSON or empty body makes
                // JObject.Parse throw, and the method returns null.
                var joResponse = JObject.Parse(restResponse.Content);
                // Parse fills the fresh configuration from the response object; the object
                // returned is the one created above in this call.
                _configuration.Parse(joResponse);
               
                return _configuration;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetConfigurations failed!");
                return null;
            }
        }

        /// <summary>
        /// One entry in the SaveUDFs payload: the ID of the stored field instance and its value as
        /// a string, whatever the field's type. It serializes as {"UdfInstanceId": ..., "Value":
        /// ...}.
        /// </summary>
        public class UDFInstance
        {
            public int UdfInstanceId { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Converts edited fields back to their string form, one UDFInstance per input UDF in the
        /// same order, reversing what GetUDFs did. FieldType picks the encoding: 1 uses the
        /// checkbox state, 2 the selected date, 8 the selected lookup entry, 9 the ticked lookup
        /// entries, and any other type passes Value through. There is no try here, so a null list
        /// throws into SaveUDFs's catch.
        /// </summary>
        public List<UDFInstance> ConstructUDFInstances(List<UDF> udfList)
        {
            List<UDFInstance> UdfInstances = new List<UDFInstance>();

            foreach (var item in udfList)
            {
                switch (item.FieldType)
                {
                    case 1:
                        // bool.ToString gives "True" or "False", which bool.TryParse in GetUDFs
                        // reads back because it ignores case.
                        UdfInstances.Add( new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = item.IsCheckboxSelected.ToString() });
                        break;

                    // A set SelectedDate is written as yyyy-MM-dd; for example, 5 March 2021
                    // becomes "2021-03-05". No date sends an empty string rather than null.
                    case 2:
                        if (item.SelectedDate != null)
                        {
                            string date = item.SelectedDate.HasValue ? item.SelectedDate.GetValueOrDefault().ToString("yyyy-MM-dd") : null;
                            UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = date });
                        }
                        else
                        {
                            UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = "" });
                        }
                        break;

                    // Only the chosen option's numeric ID is sent, so option 14 becomes "14". With
                    // nothing chosen, the value is an empty string.
                    case 8:
                        if (item.SelectedLookupData != null)
                        {
                            int option = item.SelectedLookupData.UserDefinedFieldOptionID;
                            UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = option.ToString() });
                        }
                        else
                        {
                            UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = "" });
                        }
                        break;

                    // Selected option IDs are joined with commas in LookupData order: with options
                    // 3, 5 and 7, and 3 and 7 ticked, the value is "3,7", which GetUDFs splits
                    // back apart. None ticked sends an empty string. LookupData must not be null
                    // here, because Count throws on null.
                    case 9:
                        var listCount = item.LookupData.Count(x => x.IsSelected);
                        if (listCount > 0)
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            // first suppresses the comma before the first selected ID, so the
                            // string never starts or ends with a comma.
                            bool first = true;
                            foreach (var checkItem in item.LookupData)
                            {
                                if (checkItem.IsSelected)
                                {
                                    if (!first)
                                    {
                                        stringBuilder.Append(",");
                                    }
                                    stringBuilder.Append(checkItem.UserDefinedFieldOptionID);
                                    first = false;
                                }
                            }
                            UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = stringBuilder.ToString() });
                        }
                        else
                        {
                            UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = "" });
                        }
                        break;

                    // Other field types keep the text in Value exactly as edited, null included.
                    default:
                        UdfInstances.Add(new UDFInstance { UdfInstanceId = item.UdfInstanceId, Value = item.Value });
                        break;
                }
            }
            return UdfInstances;
        }

        /// <summary>
        /// Posts the user-defined field values for one user. udfList is converted by
        /// ConstructUDFInstances and wrapped, together with the user ID and the two flags, as JSON.
        /// The result is true only for a 2xx response; any exception, including one from the
        /// conversion, gives false.
        /// </summary>
        public async Task<bool> SaveUDFs(List<UDF> udfList, int userId, bool isStudent, bool isAdmission)
        {
            try
            {

                var token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);

                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var UdfInstances = ConstructUDFInstances(udfList);
                var data = new
                {
                    UserID = userId,
                    IsStudent = isStudent,
                    IsAdmission = isAdmission,
                    UDFInstances = UdfInstances
                };

                var request = new RestRequest(Constant.SAVE_UDF, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                request.RequestFormat = DataFormat.Json;
                request.AddBody(data);
                var jsonBody = JsonConvert.SerializeObject(data, Formatting.Indented);
                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                LogHelper.LogWebServiceResponse(restResponse, false);
                return restResponse.IsSuccessful;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SaveUDFs failed!");
                return false;
            }
        }

        /// <summary>
        /// Fetches the user-defined fields and prepares each one for editing. The path constant is
        /// filled by string.Format with contactId, studentId and isAdmission, the last rendered as
        /// "True" or "False". Required fields get " *" appended to Title. Value is unpacked into
        /// the state that ConstructUDFInstances later reads back: a selected lookup entry, ticked
        /// options, a date or a checkbox.
        /// </summary>
        public async Task<List<UDF>> GetUDFs(string contactId,string studentId, bool isAdmission)
        {
            try
            {
                var tokenQuestion = await DataAccess.GetToken();
                var tokenQuestionModel = tokenQuestion;

                var responseQuestion = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(string.Format(Constant.GET_UDF, contactId,studentId,isAdmission), tokenQuestionModel, "");
                List<UDF> udfList = JsonConvert.DeserializeObject<List<UDF>>(responseQuestion);
                foreach (var udf in udfList)
                {
                    // For example, "Allergies" becomes "Allergies *". The marker is added once per
                    // fetch because the list is freshly deserialized on each call.
                    if (udf.Required)
                    {
                        udf.Title = udf.Title + " *";
                    }

                    // Choice fields are prepared only when they have options. A type 8 or 9 field
                    // with null or empty LookupData falls through to the later checks, which test
                    // only for types 2 and 1, and is left unchanged.
                    if (udf.LookupData != null && udf.LookupData.Count > 0 && udf.FieldType == 8)
                    {
                        if (!string.IsNullOrEmpty(udf.Value))
                        {
                            // Value is matched to an option by comparing the option ID as text, so
                            // "14" finds option 14; no match leaves SelectedLookupData null.
                            var selectedLookupData = udf.LookupData.Find(x => x.UserDefinedFieldOptionID.ToString() == udf.Value);
                            udf.SelectedLookupData = selectedLookupData;
                        }
                        // The "Select" placeholder with ID -1 is inserted after the search, so the
                        // search can never return it. SelectedItemTitle is then set to the
                        // placeholder's text.
                        udf.LookupData.Insert(0, new LookupData { UserDefinedFieldOptionID = -1, UserDefinedFieldText = "Select" });
                        udf.SelectedItemTitle = udf.LookupData.First().UserDefinedFieldText;
                    }
                    else if (udf.LookupData != null && udf.LookupData.Count > 0 && udf.FieldType == 9)
                    {
                        if (!string.IsNullOrEmpty(udf.Value))
                        {
                            // Splitting only on "," means "3,7" gives "3" and "7", but "3, 7"
                            // gives " 7", which matches no option ID.
                            string[] options = udf.Value.Split(new[] { "," }, StringSplitOptions.None);
                            foreach (var checkItem in udf.LookupData)
                            {
                                // Each option whose ID appears among the pieces is ticked; options
                                // not listed keep whatever IsSelected value came from the server.
                                if (options.Contains(checkItem.UserDefinedFieldOptionID.ToString()))
                                {
                                    checkItem.IsSelected = true;
                                }
                            }
                        }
                    }
                    else if (udf.FieldType == 2)
                    {
                        DateTime date;
                        // DateTime.TryParse uses the current culture. A stored "2021-03-05" parses
                        // under any culture, while a form like "05/03/2021" depends on the device
                        // locale. A failed parse leaves SelectedDate unset.
                        if (!string.IsNullOrEmpty(udf.Value) && DateTime.TryParse(udf.Value, out date))
                        {
                            udf.SelectedDate = date;
                        }
                    }
                    else if (udf.FieldType == 1)
                    {
                        if (!string.IsNullOrEmpty(udf.Value))
                        {
                            bool checkBoxSelected;
                            // A non-empty value that is not "true" or "false" in some letter case
                            // leaves IsCheckboxSelected as deserialized, while an empty value
                            // clears it.
                            if (bool.TryParse(udf.Value, out checkBoxSelected))
                            {
                                udf.IsCheckboxSelected = checkBoxSelected;
                            }
                        }
                        else{
                            udf.IsCheckboxSelected = false;
                        }
                    }
                }
                return udfList;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetUDFs failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches the additional contacts for a student, with studentId placed into the path
        /// constant by string.Format; the raw body is deserialized directly.
        /// </summary>
        public async Task<List<AdditionalContact>> GetAdditionalContacts(string studentId)
        {
            try
            {
                var tokenQuestion = await DataAccess.GetToken();
                var tokenQuestionModel = tokenQuestion;

                var responseQuestion = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(string.Format(Constant.GET_ADDITIONAL_CONTACTS, studentId), tokenQuestionModel, "");

                return JsonConvert.DeserializeObject<List<AdditionalContact>>(responseQuestion);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetAdditionalContacts failed!");
                return null;
            }
        }

        /// <summary>
        /// Chooses the loader by exact, case-sensitive comparison: only "Student" loads the
        /// selected student's details, and any other value, null included, loads the contact
        /// record. Both loaders catch their own errors, so this returns null on failure rather than
        /// throwing.
        /// </summary>
        public async Task<Person> GetPersonalData(string type)
        {
            Person person;
            if (type == "Student")
            {
                person = await GetStudentData();
            }
            else
            {
                person = await GetContactData();
            }
            return person;
        }

        /// <summary>
        /// Loads the selected student's details for the logged-in contact. The top-level "Person"
        /// object is bound directly. The loose keys beside it (Title, the flags,
        /// StudentAdditionalDetails) and the four arrays of telephones, emails, addresses and
        /// languages are then added one by one.
        /// </summary>
        private async Task<Person> GetStudentData()
        {
            try
            {
                var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var token = await DataAccess.GetToken();
                var token1 = token;
                // Both IDs go into the path: with studentID 15 and userID 42, the URL is the
                // constant followed by 15/42.
                string url = Constant.GET_PERSONAL_DETAILS + student.studentID + "/" + Settings.userID;
                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(url, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Person");
                var person = JsonConvert.DeserializeObject<Person>(contact.ToString());
                // Title must be present. If it is missing, GetValue returns null, ToString throws,
                // and the whole load returns null.
                person.Title = joResponse.GetValue("Title").ToString();
                // Each flag falls back to false when its key is absent, because null ?? false
                // hands Convert.ToBoolean a boxed false; a present key is converted from its JSON
                // value.
                person.MemberOfArmedForces = Convert.ToBoolean(joResponse.GetValue("MemberOfArmedForces") ?? false);
                person.StudentAdditionalDetails = JsonConvert.DeserializeObject<StudentAdditionalDetails>(joResponse.GetValue("StudentAdditionalDetails").ToString());

                person.TelephonesVisible = Convert.ToBoolean(joResponse.GetValue("TelephonesVisible") ?? false);
                person.EmailsVisible = Convert.ToBoolean(joResponse.GetValue("EmailsVisible") ?? false);
                person.AddressesVisible = Convert.ToBoolean(joResponse.GetValue("AddressesVisible") ?? false);
                person.LanguagesVisible = Convert.ToBoolean(joResponse.GetValue("LanguagesVisible") ?? false);
                person.IsSourceAdmissionForm  = Convert.ToBoolean(joResponse.GetValue("IsSourceAdmissionForm") ?? false);
                person.IsOtherContact  = Convert.ToBoolean(joResponse.GetValue("IsOtherContact") ?? false);
                contact = joResponse.GetValue("Telephones");
                var telephones = new List<Telephones>();
                // The four array loops share one shape: each element is handed to the item's own
                // Parse and added in server order. An absent array key makes contact null and the
                // foreach throw, which discards the whole person.
                foreach (var pro in contact)
                {
                    var items = new Telephones();
                    items.Parse(pro);
                    telephones.Add(items);
                }
                person.Telephones = telephones;

                contact = joResponse.GetValue("Emails");
                var emails = new List<Emails>();
                foreach (var pro in contact)
                {
                    var items = new Emails();
                    items.Parse(pro);
                    emails.Add(items);
                }
                person.Emails = emails;

                contact = joResponse.GetValue("Addresses");
                var addresses = new List<Address>();
                foreach (var pro in contact)
                {
                    var items = new Address();
                    items.Parse(pro);
                    addresses.Add(items);
                }
                person.Addresses = addresses;

                contact = joResponse.GetValue("Languages");
                var languages = new List<Languages>();
                foreach (var pro in contact)
                {
                    var items = new Languages();
                    items.Parse(pro);
                    languages.Add(items);
                }
                // Languages are stored on StudentAdditionalDetails rather than on person, so that
                // object must have been deserialized above for this assignment to succeed.
                person.StudentAdditionalDetails.Languages = languages;
                return person;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetStudentData failed!");
                return null;
            }
        }

        /// <summary>
        /// Loads the contact's record, reading the same keys as GetStudentData plus four integer
        /// fields. The path comes from a format constant that receives only the student ID.
        /// </summary>
        private async Task<Person> GetContactData()
        {
            try
            {
                var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var token = await DataAccess.GetToken();
                var token1 = token;
                string extendUrl = Constant.GET_PERSONAL_DETAILS_MB;
                // Only studentID fills the format here; unlike GetStudentData, Settings.userID is
                // not placed in this path.
                string url = string.Format(extendUrl, student.studentID);
                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(url, token1, "");
                JObject joResponse = response;
                JToken contact = joResponse.GetValue("Person");
                var person = JsonConvert.DeserializeObject<Person>(contact.ToString());
                person.Title = joResponse.GetValue("Title").ToString();
                person.MemberOfArmedForces = Convert.ToBoolean(joResponse.GetValue("MemberOfArmedForces") ?? false);
                person.StudentAdditionalDetails = JsonConvert.DeserializeObject<StudentAdditionalDetails>(joResponse.GetValue("StudentAdditionalDetails").ToString());
                person.TelephonesVisible = Convert.ToBoolean(joResponse.GetValue("TelephonesVisible") ?? false);
                person.EmailsVisible = Convert.ToBoolean(joResponse.GetValue("EmailsVisible") ?? false);
                person.AddressesVisible = Convert.ToBoolean(joResponse.GetValue("AddressesVisible") ?? false);
                person.LanguagesVisible = Convert.ToBoolean(joResponse.GetValue("LanguagesVisible") ?? false);
                person.IsSourceAdmissionForm = Convert.ToBoolean(joResponse.GetValue("IsSourceAdmissionForm") ?? false);
                person.IsOtherContact = Convert.ToBoolean(joResponse.GetValue("IsOtherContact") ?? false);
                // The four integers default to 0 when their key is missing. SavePersonalData later
                // sends these same fields back from the Person it is given.
                person.StudentRelationTypeId = Convert.ToInt32(joResponse.GetValue("StudentRelationTypeId") ?? 0);
                person.ContactPriority = Convert.ToInt32(joResponse.GetValue("ContactPriority") ?? 0);
                person.StudentId = Convert.ToInt32(joResponse.GetValue("StudentId") ?? 0);
                person.StudentContactID = Convert.ToInt32(joResponse.GetValue("StudentContactID") ?? 0);
                contact = joResponse.GetValue("Telephones");
                var telephones = new List<Telephones>();
                foreach (var pro in contact)
                {
                    var items = new Telephones();
                    items.Parse(pro);
                    telephones.Add(items);
                }
                person.Telephones = telephones;

                contact = joResponse.GetValue("Emails");
                var emails = new List<Emails>();
                foreach (var pro in contact)
                {
                    var items = new Emails();
                    items.Parse(pro);
                    emails.Add(items);
                }
                person.Emails = emails;

                contact = joResponse.GetValue("Addresses");
                var addresses = new List<Address>();
                foreach (var pro in contact)
                {
                    var items = new Address();
                    items.Parse(pro);
                    addresses.Add(items);
                }
                person.Addresses = addresses;

                contact = joResponse.GetValue("Languages");
                var languages = new List<Languages>();
                foreach (var pro in contact)
                {
                    var items = new Languages();
                    items.Parse(pro);
                    languages.Add(items);
                }
                person.StudentAdditionalDetails.Languages = languages;
                return person;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetContactData failed!");
                return null;
            }
        }

        /// <summary>
        /// Private types that shape the save payload. NewTelephone nests the number in its own
        /// object, so an entry serializes as
        /// {"ID":12,"Telephone":{"Number":"555"},"TelephoneTypeCategory":2}.
        /// </summary>
        private class NewTelephone
        {
            public int ID { get; set; }
            public NewNumber Telephone { get; set; }
            public int TelephoneTypeCategory { get; set; }
        }

        /// <summary>
        /// Holds only the number text, giving the nested Telephone object in each entry.
        /// </summary>
        private class NewNumber
        {
            public string Number { get; set; }
        }

        /// <summary>
        /// Same nested shape for email: {"ID":..., "Email":{"Address":"..."}, "EmailType":...}.
        /// </summary>
        private class NewEmail
        {
            public int ID { get; set; }
            public NewEmailAddress Email { get; set; }
            public int EmailType { get; set; }
        }

        /// <summary>
        /// Holds only the address text inside NewEmail.
        /// </summary>
        private class NewEmailAddress
        {
            public string Address { get; set; }
        }

        /// <summary>
        /// Wraps a whole Address object together with an integer ID and the address type. Both save
        /// methods put the caller's own Address object here, not a copy.
        /// </summary>
        private class NewAddress
        {
            public int ID { get; set; }
            public Address Address { get; set; }
            public int AddressTypeID { get; set; }
        }

        /// <summary>
        /// Flat language entry; in both save methods, the Language text comes from LanguageName on
        /// the source item.
        /// </summary>
        private class NewLanguage
        {
            public int ID { get; set; }
            public int LanguageID { get; set; }
            public string Language { get; set; }
            public int LanguageTypeID { get; set; }
            public string LanguageType { get; set; }
        }

        /// <summary>
        /// Saves personal details for the student or a contact. The Person is mapped into anonymous
        /// objects and DTO lists, which are combined into one payload whose visibility flags come
        /// from config according to type. The payload is serialized to JSON, Base64-encoded as
        /// UTF-8 and posted inside {"base64EncodedString": ...}. It returns true only for a 2xx
        /// response; any exception, for example from a null StudentAdditionalDetails or a null
        /// list, gives false.
        /// </summary>
        public async Task<bool> SavePersonalData(Person data, string type, DataCollectionConfiguration config)
        {
            try
            {
                var token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);

                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var emergencyPhoneVisible = data.StudentAdditionalDetails.EmergencyConsentGivenToSchool;
                // DateOfBirth is reduced to its date and written as yyyy-MM-dd, so 14 September
                // 2012 at 08:30 is sent as "2012-09-14".
                var pesonalInformation = new
                {
                    PersonID = data.PersonID,
                    PrefixID = data.PrefixID,
                    FirstName = data.FirstName,
                    MiddleName = data.MiddleName,
                    LastName = data.LastName,
                    PreferredFirstName = data.PreferredFirstName,
                    PreferredLastName = data.PreferredLastName,
                    FormerLastName = data.FormerLastName,
                    DateOfBirth = data.DateOfBirth.Date.ToString("yyyy-MM-dd"),
                    Honours = data.Honours,
                    Salutation = data.Salutation,
                    FormsOfWrittenContactID = data.FormsOfWrittenContactID
                };

                // CountryArrivalDate is passed through as whatever type the model holds, leaving
                // its format to the serializer.
                var countryArrivalDate = data.StudentAdditionalDetails.CountryArrivalDate;

                // The student block is built on every call but sent only when type is "Student".
                // For contacts StudentDetailsDC is null, yet reading data.StudentAdditionalDetails
                // here still requires that object to exist.
                var student = new
                {
                    GenderVal = data.StudentAdditionalDetails.GenderVal,
                    GenderText = data.StudentAdditionalDetails.GenderText,

                    BirthCountryVal = data.StudentAdditionalDetails.BirthCountryVal,
                    BirthCountryText = data.StudentAdditionalDetails.BirthCountryText,
                    CountryArrivalDate = countryArrivalDate,

                    ReligiousAffiliationVal = data.StudentAdditionalDetails.ReligiousAffiliationVal,
                    ReligiousAffiliationText = data.StudentAdditionalDetails.ReligiousAffiliationText,

                    EthnicityVal = data.StudentAdditionalDetails.EthnicityVal,
                    EthnicityText = data.StudentAdditionalDetails.EthnicityText,

                    RefugeeAsylumSeekerTypeVal = data.StudentAdditionalDetails.RefugeeAsylumSeekerTypeVal,
                    RefugeeAsylumSeekerTypeText = data.StudentAdditionalDetails.RefugeeAsylumSeekerTypeText,

                    GypsyCodeVal = data.StudentAdditionalDetails.GypsyCodeVal,
                    GypsyCodeText = data.StudentAdditionalDetails.GypsyCodeText,

                    NationalityVal = data.StudentAdditionalDetails.NationalityVal,
                    NationalityText = data.StudentAdditionalDetails.NationalityText,

                    ServiceChildrenInEducationVal = data.StudentAdditionalDetails.ServiceChildrenInEducationVal,
                    ServiceChildrenInEducationText = data.StudentAdditionalDetails.ServiceChildrenInEducationText,

                    NHSNumber = data.StudentAdditionalDetails.NHSNumber,

                    BloodGroupVal = data.StudentAdditionalDetails.BloodGroupVal,
                    BloodGroupText = data.StudentAdditionalDetails.BloodGroupText,

                    EmergencyConsentGivenToSchool = data.StudentAdditionalDetails.EmergencyConsentGivenToSchool,

                    ParamedicalSupportTypeVal = data.StudentAdditionalDetails.ParamedicalSupportTypeVal,
                    ParamedicalSupportTypeText = data.StudentAdditionalDetails.ParamedicalSupportTypeText,

                    SurgeryVal = data.StudentAdditionalDetails.SurgeryVal,
                    SurgeryText = data.StudentAdditionalDetails.SurgeryText,

                    MedicalConditionVal = data.StudentAdditionalDetails.MedicalConditionVal,
                    MedicalConditionText = data.StudentAdditionalDetails.MedicalConditionText,

                    DisabilityVal = data.StudentAdditionalDetails.DisabilityVal,
                    DisabilityText = data.StudentAdditionalDetails.DisabilityText,

                    NewSurgeryDetails = data.StudentAdditionalDetails.NewSurgeryDetails,
                    PreviousSchools = data.StudentAdditionalDetails.PreviousSchools
                };

                // Each telephone becomes a NewTelephone with the number nested under Telephone, in
                // the order of data.Telephones. A null list throws, and the save reports false.
                var newTelephones = new List<NewTelephone>();
                foreach (var pro in data.Telephones)
                {
                    var items = new NewTelephone();
                    items.ID = pro.TelephoneID;
                    items.Telephone = new NewNumber { Number = pro.Number };
                    items.TelephoneTypeCategory = pro.TelephoneTypeCategory;
                    newTelephones.Add(items);
                }

                var newEmails = new List<NewEmail>();
                foreach (var pro in data.Emails)
                {
                    var items = new NewEmail();
                    items.ID = pro.EmailID;
                    items.Email = new NewEmailAddress() { Address = pro.Address };
                    items.EmailType = pro.EmailType;
                    newEmails.Add(items);
                }

                // Addresses are sent as the caller's own Address objects. AddressID is a string: a
                // null ID gives an integer ID of 0, because Convert.ToInt32 returns 0 for a null
                // string, while a non-numeric ID throws and the save returns false.
                var newAddresses = new List<NewAddress>();
                foreach (var pro in data.Addresses)
                {
                    var items = new NewAddress();
                    items.ID = Convert.ToInt32(pro.AddressID);

                    // items.Address is the same object as pro. When AddressID was null, these
                    // lines write "0" into ID and AddressID of the caller's Address, and the
                    // change stays visible in data.Addresses after the call.
                    items.Address = pro;
                    items.Address.ID = pro.AddressID ?? "0";
                    items.Address.AddressID = pro.AddressID ?? "0";
                    items.AddressTypeID = pro.AddressTypeID;
                    newAddresses.Add(items);
                }

                // Language entries are copied field by field from
                // StudentAdditionalDetails.Languages, with LanguageName renamed to Language.
                var newLanguages = new List<NewLanguage>();
                foreach (var pro in data.StudentAdditionalDetails.Languages)
                {
                    var items = new NewLanguage();
                    items.ID = pro.ID;
                    items.LanguageID = pro.LanguageID;
                    items.Language = pro.LanguageName;
                    items.LanguageTypeID = pro.LanguageTypeID;
                    items.LanguageType = pro.LanguageType;
                    newLanguages.Add(items);
                }


                // For "Student", the telephone, email and address flags come from the student
                // settings in config, and otherwise from the contact settings. LanguagesVisible
                // uses the student language setting for both types. ContactId is the logged-in
                // user from Settings, and IsSourceAdmissionForm also comes from Settings rather
                // than from data.
                var personalData = new
                {
                    PersonalDetails = pesonalInformation,
                    ContactId = Settings.userID,
                    MemberOfArmedForces = data.MemberOfArmedForces,
                    Telephones = newTelephones,
                    TelephonesVisible = (type == "Student") ? config.MCASStudentPersonalTelephoneVisible : config.MCASContactDetailsTelephoneVisible,
                    Emails = newEmails,
                    EmailsVisible = (type == "Student") ? config.MCASStudentPersonalEmailVisible : config.MCASContactDetailsEmailVisible,
                    Addresses = newAddresses,
                    AddressesVisible = (type == "Student") ? config.MCASStudentDetailsHomeVisible : config.MCASContactDetailsHomeVisible,
                    StudentDetailsDC = (type == "Student") ? student : null,
                    Languages = newLanguages,
                    LanguagesVisible = config.MCASStudentPersonalLanguageVisible,
                    IsSourceAdmissionForm = Settings.IsAdmissionFormNeedsToBeShown,
                    IsOtherContact = data.IsOtherContact,
                    StudentRelationTypeId = data.StudentRelationTypeId,
                    ContactPriority = data.ContactPriority,
                    StudentId = data.StudentId,
                    StudentContactID = data.StudentContactID
                };

                var request = new RestRequest(Constant.SAVE_PERSONAL_DETAILS, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                // The payload is serialized here with Json.NET, not by RestSharp, because it has
                // to become bytes and be encoded before the request body is built.
                var json = JsonConvert.SerializeObject(personalData);
                // The UTF-8 bytes of the JSON become Base64; for example, the text {"a":1} would
                // become eyJhIjoxfQ==.
                var base64Encode = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                // The server receives only this wrapper object, so the whole payload travels
                // inside the single base64EncodedString field.
                var body = new
                {
                    base64EncodedString = base64Encode
                };

                request.RequestFormat = DataFormat.Json;
                request.AddBody(body);

                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                LogHelper.LogWebServiceResponse(restResponse, false);
                // Only the status matters here; the response body is not read.
                var status = restResponse.IsSuccessful;
                return status;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SavePersonalData failed!");
                return false;
            }
        }

        /// <summary>
        /// Saves an additional contact to the same SAVE_PERSONAL_DETAILS path as SavePersonalData,
        /// with the same field mapping. Here the payload is posted as plain JSON rather than as
        /// Base64 inside a wrapper. It leaves out PersonID, ContactId and StudentContactID, and it
        /// does not default null address IDs on the Address objects.
        /// </summary>
        public async Task<bool> SaveAdditionalContactPersonalData(Person data, string type, DataCollectionConfiguration config)
        {
            try
            {
                var token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);

                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var emergencyPhoneVisible = data.StudentAdditionalDetails.EmergencyConsentGivenToSchool;
                // PersonalDetails here has no PersonID, so the person fields go to the server
                // without one.
                var pesonalInformation = new
                {
                    PrefixID = data.PrefixID,
                    FirstName = data.FirstName,
                    MiddleName = data.MiddleName,
                    LastName = data.LastName,
                    PreferredFirstName = data.PreferredFirstName,
                    PreferredLastName = data.PreferredLastName,
                    FormerLastName = data.FormerLastName,
                    DateOfBirth = data.DateOfBirth.Date.ToString("yyyy-MM-dd"),
                    Honours = data.Honours,
                    Salutation = data.Salutation,
                    FormsOfWrittenContactID = data.FormsOfWrittenContactID
                };

                var countryArrivalDate = data.StudentAdditionalDetails.CountryArrivalDate;

                var student = new
                {
                    GenderVal = data.StudentAdditionalDetails.GenderVal,
                    GenderText = data.StudentAdditionalDetails.GenderText,

                    BirthCountryVal = data.StudentAdditionalDetails.BirthCountryVal,
                    BirthCountryText = data.StudentAdditionalDetails.BirthCountryText,
                    CountryArrivalDate = countryArrivalDate,

                    ReligiousAffiliationVal = data.StudentAdditionalDetails.ReligiousAffiliationVal,
                    ReligiousAffiliationText = data.StudentAdditionalDetails.ReligiousAffiliationText,

                    EthnicityVal = data.StudentAdditionalDetails.EthnicityVal,
                    EthnicityText = data.StudentAdditionalDetails.EthnicityText,

                    RefugeeAsylumSeekerTypeVal = data.StudentAdditionalDetails.RefugeeAsylumSeekerTypeVal,
                    RefugeeAsylumSeekerTypeText = data.StudentAdditionalDetails.RefugeeAsylumSeekerTypeText,

                    GypsyCodeVal = data.StudentAdditionalDetails.GypsyCodeVal,
                    GypsyCodeText = data.StudentAdditionalDetails.GypsyCodeText,

                    NationalityVal = data.StudentAdditionalDetails.NationalityVal,
                    NationalityText = data.StudentAdditionalDetails.NationalityText,

                    ServiceChildrenInEducationVal = data.StudentAdditionalDetails.ServiceChildrenInEducationVal,
                    ServiceChildrenInEducationText = data.StudentAdditionalDetails.ServiceChildrenInEducationText,

                    NHSNumber = data.StudentAdditionalDetails.NHSNumber,

                    BloodGroupVal = data.StudentAdditionalDetails.BloodGroupVal,
                    BloodGroupText = data.StudentAdditionalDetails.BloodGroupText,

                    EmergencyConsentGivenToSchool = data.StudentAdditionalDetails.EmergencyConsentGivenToSchool,

                    ParamedicalSupportTypeVal = data.StudentAdditionalDetails.ParamedicalSupportTypeVal,
                    ParamedicalSupportTypeText = data.StudentAdditionalDetails.ParamedicalSupportTypeText,

                    SurgeryVal = data.StudentAdditionalDetails.SurgeryVal,
                    SurgeryText = data.StudentAdditionalDetails.SurgeryText,

                    MedicalConditionVal = data.StudentAdditionalDetails.MedicalConditionVal,
                    MedicalConditionText = data.StudentAdditionalDetails.MedicalConditionText,

                    DisabilityVal = data.StudentAdditionalDetails.DisabilityVal,
                    DisabilityText = data.StudentAdditionalDetails.DisabilityText,

                    NewSurgeryDetails = data.StudentAdditionalDetails.NewSurgeryDetails,
                    PreviousSchools = data.StudentAdditionalDetails.PreviousSchools
                };

                var newTelephones = new List<NewTelephone>();
                foreach (var pro in data.Telephones)
                {
                    var items = new NewTelephone();
                    items.ID = pro.TelephoneID;
                    items.Telephone = new NewNumber { Number = pro.Number };
                    items.TelephoneTypeCategory = pro.TelephoneTypeCategory;
                    newTelephones.Add(items);
                }

                var newEmails = new List<NewEmail>();
                foreach (var pro in data.Emails)
                {
                    var items = new NewEmail();
                    items.ID = pro.EmailID;
                    items.Email = new NewEmailAddress() { Address = pro.Address };
                    items.EmailType = pro.EmailType;
                    newEmails.Add(items);
                }

                var newAddresses = new List<NewAddress>();
                foreach (var pro in data.Addresses)
                {
                    var items = new NewAddress();
                    // A null AddressID still gives an ID of 0 through Convert.ToInt32. Unlike in
                    // SavePersonalData, the Address object itself is sent unchanged.
                    items.ID = Convert.ToInt32(pro.AddressID);
                    items.Address = pro;
                    items.AddressTypeID = pro.AddressTypeID;
                    newAddresses.Add(items);
                }

                var newLanguages = new List<NewLanguage>();
                foreach (var pro in data.StudentAdditionalDetails.Languages)
                {
                    var items = new NewLanguage();
                    items.ID = pro.ID;
                    items.LanguageID = pro.LanguageID;
                    items.Language = pro.LanguageName;
                    items.LanguageTypeID = pro.LanguageTypeID;
                    items.LanguageType = pro.LanguageType;
                    newLanguages.Add(items);
                }


                // Visibility flags follow the same choice by type as in SavePersonalData;
                // StudentId is sent but StudentContactID is not.
                var personalData = new
                {
                    PersonalDetails = pesonalInformation,
                    MemberOfArmedForces = data.MemberOfArmedForces,
                    Telephones = newTelephones,
                    TelephonesVisible = (type == "Student") ? config.MCASStudentPersonalTelephoneVisible : config.MCASContactDetailsTelephoneVisible,
                    Emails = newEmails,
                    EmailsVisible = (type == "Student") ? config.MCASStudentPersonalEmailVisible : config.MCASContactDetailsEmailVisible,
                    Addresses = newAddresses,
                    AddressesVisible = (type == "Student") ? config.MCASStudentDetailsHomeVisible : config.MCASContactDetailsHomeVisible,
                    StudentDetailsDC = (type == "Student") ? student : null,
                    Languages = newLanguages,
                    LanguagesVisible = config.MCASStudentPersonalLanguageVisible,
                    IsSourceAdmissionForm = Settings.IsAdmissionFormNeedsToBeShown,
                    IsOtherContact = data.IsOtherContact,
                    StudentRelationTypeId = data.StudentRelationTypeId,
                    ContactPriority = data.ContactPriority,
                    StudentId = data.StudentId
                };

                var request = new RestRequest(Constant.SAVE_PERSONAL_DETAILS, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                // Here RestSharp serializes personalData itself; RequestFormat is set first so
                // that AddBody uses JSON.
                request.RequestFormat = DataFormat.Json;
                request.AddBody(personalData);

                client.ExecuteAsync(request, restResponse => { taskCompletionSource.SetResult(restResponse); });

                var response = await taskCompletionSource.Task;

                var restResponse = response;
                LogHelper.LogWebServiceResponse(restResponse, false);
                var status = restResponse.IsSuccessful;
                return status;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SaveAdditionalContactPersonalData failed!");
                return false;
            }
        }

        /// <summary>
        /// Fetches the country list as raw text and binds the whole body to CountriesList, giving
        /// null on any failure.
        /// </summary>
        public async Task<CountriesList> GetCountries()
        {
            try
            {
                var token = await DataAccess.GetToken();
                var token1 = token;
                var countryresponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(Constant.GET_COUNTRIES, token1, "");
                
                return JsonConvert.DeserializeObject<CountriesList>(countryresponse);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetCountries failed!");
                return null;
            }
        }
    }
}
