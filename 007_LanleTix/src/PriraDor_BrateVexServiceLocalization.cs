/*
 * Localizes message text through a remote service client and falls back to each message's default
 * value when the language id is missing, English or test, or when the call fails.
 * BrateVexServiceLocalizationShared keeps a language id, a customer profile id and a service
 * client in static properties, each read and written under its own lock. For a single message,
 * GetSingleLocalizedMessage either decides locally through UseMessageDefaultValue or calls
 * LocalizeMessageEndpoint. For a list, GetMultipleLocalizedMessages calls
 * LocalizeMultipleMessages, which checks the whole batch with
 * ValidateParametersForMultipleMessages before calling LocalizeMultipleMessagesEndPoint, and then
 * copies each result back onto its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.Wcf;
using System.Text;


namespace LanleTix
{
    
    internal static class BrateVexServiceLocalizationShared
    {
        /// <summary>
        /// Each property has its own lock object, so a single read or write is atomic and visible
        /// across threads, but reading two properties in turn does not give a combined snapshot.
        /// </summary>
        private static readonly object _lockLanguageID = new object();
        public static string LanguageID
        {
            get
            {
                lock (_lockLanguageID)
                {
                    return _languageId;
                }


            }
            set
            {
                lock (_lockLanguageID)
                {
                    _languageId = value;
                }


            }
        }
        /// <summary>
        /// Starts as null, and the getter returns null until a caller sets a value.
        /// </summary>
        private static string _languageId = null;
        private static readonly object _lockCustProfileID = new object();
        public static int CustProfileID
        {
            get
            {
                lock (_lockCustProfileID)
                {
                    return _custProfileID;
                }

            }
            set
            {
                lock (_lockCustProfileID)
                {
                    _custProfileID = value;
                }
            }
        }
        /// <summary>
        /// Starts at 0 until a caller sets a value.
        /// </summary>
        private static int _custProfileID = 0;


        private static readonly object _lockDorveRixSvcClient = new object();
        /// <summary>
        /// The lock covers only getting or swapping the reference; calls made on the returned
        /// client run outside it.
        /// </summary>
        public static LanleTix.DorveRixServices.DorveRixServiceClient RemoteDorveRixServiceClient
        {
            get
            {
                lock (_lockDorveRixSvcClient)
                { 
                    return _remoteDorveRixServiceClient;
                }
            }
            set
            {
                lock (_lockDorveRixSvcClient)
                {
                    _remoteDorveRixServiceClient = value;
                }
            }
        }
        private static LanleTix.DorveRixServices.DorveRixServiceClient _remoteDorveRixServiceClient = null;

    }


    internal static class BrateVexServiceLocalizationUtilities
    {
        public const string GROUPID_TCWCFSERVICES_EVENTMGR = "DorveRixServices-EventMgr";
        private const string ENGLISH_LANGUAGE_ID = "english";
        private const string TEST_LANGUAGE_ID = "test";

        #region Functions that get results back from the Remote DorveRixService Client



        

        /// <summary>
        /// Fills LocalizedValue on each item of the passed list in place and returns that same
        /// list. For each parameter it uses the first result with equal LanguageID, GroupID and
        /// Key, and takes that result's value only when it is Successful; otherwise, or when
        /// nothing matches, it uses the parameter's DefaultValue. So a key the service did not
        /// return, or every parameter after an exception inside LocalizeMultipleMessages, ends up
        /// with its default.
        /// </summary>
        public static List<LocalizeMessageParameters> GetMultipleLocalizedMessages(LanleTix.DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient, List<LocalizeMessageParameters> liParametersPreProcessExport, string sCallingMethod, int? CustProfileID, string sCallingApplication)
        {
            List<LocalizeMessageResults> liDorveRixServiceResults = LocalizeMultipleMessages(remoteDorveRixServiceClient, liParametersPreProcessExport,
                                                                sCallingMethod, CustProfileID, sCallingApplication);

            foreach (LocalizeMessageParameters parameter in liParametersPreProcessExport)
            {

                // The match is exact and case-sensitive on all three fields, and only the first
                // result counts, so two parameters with the same triple get the same value.
                LocalizeMessageResults localizedResult = liDorveRixServiceResults.Where(x => x.LanguageID == parameter.LanguageID &&
                                                                                                                            x.GroupID == parameter.GroupID &&
                                                                                                                            x.Key == parameter.Key).FirstOrDefault();

                if (localizedResult != null)
                {
                    if (localizedResult.Successful)
                    {
                        parameter.LocalizedValue = localizedResult.LocalizedValue;
                    }
                    else
                    {
                        // An unsuccessful result may still carry text, such as the prefixed value
                        // for a test item in a batch with a missing language id, but the plain
                        // default is used here.
                        parameter.LocalizedValue = parameter.DefaultValue;
                    }
                }
                else
                {
                    parameter.LocalizedValue = parameter.DefaultValue;
                }
            }


            // Returns the caller's own list object, not a copy.
            return liParametersPreProcessExport;
        }

        /// <summary>
        /// Retrieves the passed in key's value from the remote localization service for the language specified.
        /// </summary>
        /// <param name="languageId">Use Supported LanguageID.  If you pass null, the defaultValue is used</param>
        /// <param name="key"></param>
        /// <param name="defaultValue">The value that is used if the entry is not found</param>
        /// <returns>passed in key's value from the localization service or the defaultValue. </returns>
        public static LocalizeMessageResults GetSingleLocalizedMessage(LanleTix.DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient, string key, string defaultValue, string languageId = null, string groupId = null, string callingMethod = null, int? custProfileID = null, string callingApplication = null)
        {
            // Only Successful and LocalizedValue are ever set on this result; GroupID, Key and
            // LanguageID keep their defaults.
            LocalizeMessageResults individualResult = new LocalizeMessageResults();
            try
            {
                bool bSuccessful = false;
                bool bIsTestLocalization = false;

                // A null, empty, English or test language id, compared in any case, returns here
                // without logging or contacting the service.
                if (UseMessageDefaultValue(defaultValue, languageId, out bSuccessful, out bIsTestLocalization))
                {
                    individualResult = GenerateMessageResultUsingDefaultValue(bSuccessful, bIsTestLocalization, defaultValue);
                    return individualResult;
                }

                // Logs every argument with event id 33009 before making the remote call.
                DranonoIntSvcLog.LogMessage("Calling LocalizeMessageEndpoint" + Environment.NewLine + 
                    "    languageId=" + languageId + Environment.NewLine +
                    "    groupId=" + groupId + Environment.NewLine +
                    "    key=" + key + Environment.NewLine +
                    "    defaultValue=" + defaultValue + Environment.NewLine +
                    "    custProfileID=" + custProfileID + Environment.NewLine +
                    "    callingMethod=" + callingMethod + Environment.NewLine +
                    "    callingApplication=" + callingApplication + Environment.NewLine + " ", System.Diagnostics.EventLogEntryType.Information, 33009, true);


                // A null custProfileID is sent as 0.
                LocalizeMessageResults wcfResult = remoteDorveRixServiceClient.LocalizeMessageEndpoint(
                    languageId,
                    groupId,
                    key,
                    defaultValue,
                    custProfileID.GetValueOrDefault(),
                    callingMethod,
                    callingApplication);

                // An unsuccessful service result is replaced by the caller's default rather than
                // by the service's value.
                if (wcfResult.Successful)
                {
                    individualResult.Successful = true;
                    individualResult.LocalizedValue = wcfResult.LocalizedValue;
                }
                else
                {
                    individualResult.Successful = false;
                    individualResult.LocalizedValue = defaultValue;
                }
                
            }
            catch (Exception ex)
            {
                // After an exception, Successful is false and LocalizedValue is the defaultValue.
                DranonoIntSvcLog.LogException(new Exception("Exception occurred during GetSingleLocalizedMessage, details: " + ex.ToString()), 0);
                individualResult.Successful = false;
                individualResult.LocalizedValue = defaultValue;
            }

            return individualResult;
        }




         /// <summary>
         /// Returns one result per parameter when the batch is decided locally, or one per result
         /// the service returns; in the service path the list follows the service's results, so a
         /// parameter the service leaves out gets no entry. On an exception the entries already
         /// collected are kept and marked unsuccessful.
         /// </summary>
         private static List<LocalizeMessageResults> LocalizeMultipleMessages(LanleTix.DorveRixServices.DorveRixServiceClient remoteDorveRixServiceClient, List<LocalizeMessageParameters> parameters, string callingMethod, int? custProfileID, string callingApplication)
        {
            List<LocalizeMessageResults> individualResults = new List<LocalizeMessageResults>();
            try
            {
                LocalizeMessageResults overallResult = new LocalizeMessageResults();

                bool bLanguageIDMissingForOneOrMoreParameters = false, bLanguageIDIsTestForAllParameters = false, bLanguageIDisEnglishForAllParameters = false;

                // At most one of the three flags comes back true, checked in the order missing,
                // test, English.
                ValidateParametersForMultipleMessages(parameters,
                                                        out bLanguageIDMissingForOneOrMoreParameters,
                                                        out bLanguageIDIsTestForAllParameters,
                                                        out bLanguageIDisEnglishForAllParameters);

                // If any parameter lacks a language id, the whole batch uses defaults and is
                // reported unsuccessful, even the items that have a real language. A batch that is
                // all test or all English uses defaults and is reported successful.
                if (bLanguageIDMissingForOneOrMoreParameters || bLanguageIDisEnglishForAllParameters || bLanguageIDIsTestForAllParameters)
                {
                   
                    foreach (LocalizeMessageParameters parameter in parameters)
                    {
                        
                        // For example, in an all-test batch a parameter with DefaultValue "Save"
                        // gets LocalizedValue "!##!_Save" and Successful set to true.
                        individualResults.Add(
                                new LocalizeMessageResults()
                                {
                                    GroupID = parameter.GroupID,
                                    LanguageID = parameter.LanguageID,
                                    Key = parameter.Key,
                                    Successful = !bLanguageIDMissingForOneOrMoreParameters,  // (if we are using default values because we are doing english or test, we consider that "successful")
                                    LocalizedValue = parameter.LanguageID == TEST_LANGUAGE_ID ? "!##!_" + parameter.DefaultValue : parameter.DefaultValue
                                }
                            );
                    }
                    // An empty list also returns here, as an empty result, because 0 test items
                    // out of 0 counts as all-test.
                    return individualResults;
                }
                
                //if here, then we want to get some or all of the passed in messages from the localization service
                StringBuilder sbLogData = new StringBuilder();
                // Builds a tag-delimited listing of each parameter's fields, plus the profile id,
                // calling method and calling application, and logs it as one message with event id
                // 33009.
                sbLogData.Append("Calling LocalizeMultipleMessagesEndPoint");
                sbLogData.Append(Environment.NewLine);
                sbLogData.Append("<LocalizeMessageParameters>");
                sbLogData.Append(Environment.NewLine);
                foreach (LocalizeMessageParameters parameter in parameters)
                {
                    sbLogData.Append("<LocalizeMessageParameter>");
                    sbLogData.Append(Environment.NewLine);
                    sbLogData.Append("<LanguageID>" + parameter.LanguageID + "</LanguageID>");
                    sbLogData.Append(Environment.NewLine);
                    sbLogData.Append("<GroupID>" + parameter.GroupID + "</GroupID>");
                    sbLogData.Append(Environment.NewLine);
                    sbLogData.Append("<Key>" + parameter.Key + "</Key>");
                    sbLogData.Append(Environment.NewLine);
                    sbLogData.Append("<DefaultValue>" + parameter.DefaultValue + "</DefaultValue>");
                    sbLogData.Append(Environment.NewLine);
                    sbLogData.Append("</LocalizeMessageParameter>");
                    sbLogData.Append(Environment.NewLine);
                }
                sbLogData.Append("</LocalizeMessageParameters>");
                sbLogData.Append(Environment.NewLine);
                // A null custProfileID formats as an empty string in this log, while the call
                // below sends 0.
                sbLogData.Append("<CustProfileID>" + string.Format("{0}", custProfileID) + "</CustProfileID>");
                sbLogData.Append(Environment.NewLine);
                sbLogData.Append("<CallingMethod>" + callingMethod + "</CallingMethod>");
                sbLogData.Append(Environment.NewLine);
                sbLogData.Append("<CallingApplication>" + callingApplication + "</CallingApplication>");
                sbLogData.Append(Environment.NewLine);

                DranonoIntSvcLog.LogMessage(sbLogData.ToString(), System.Diagnostics.EventLogEntryType.Information, 33009, true);



                // A mixed batch, such as some English items and some other languages, is sent
                // whole, so the service resolves the English items too.
                LocalizeMessageResults[] wcfResults = remoteDorveRixServiceClient.LocalizeMultipleMessagesEndPoint(parameters.ToArray(), custProfileID.GetValueOrDefault(), callingMethod, callingApplication);

                foreach (LocalizeMessageResults result in wcfResults)
                {
                    // Successful results are copied into new objects rather than added as
                    // received.
                    if (result.Successful)
                    {
                        individualResults.Add(
                            new LocalizeMessageResults()
                            {
                                Successful = true,
                                LocalizedValue = result.LocalizedValue,
                                GroupID = result.GroupID,
                                Key = result.Key,
                                LanguageID = result.LanguageID
                            }
                        );

                        overallResult.Successful = true;
                        overallResult.LocalizedValue = result.LocalizedValue;  // this gets updated multiple times (doesn't really matter because this function returns the list of results)
                    }
                    else
                    {
                        // For a failed result, the default comes from the first parameter with the
                        // same language, group and key.
                        string sDefaultValue = string.Empty;
                        LocalizeMessageParameters parameter = parameters.Where(x => x.LanguageID == result.LanguageID && x.GroupID == result.GroupID && x.Key == result.Key).FirstOrDefault();
                        if (parameter != null)
                        {
                            sDefaultValue = parameter.DefaultValue;
                        }
                        else
                        {
                            sDefaultValue = result.LocalizedValue;
                        }

                        individualResults.Add(
                            new LocalizeMessageResults()
                            {
                                Successful = false,
                                LocalizedValue = sDefaultValue,
                                GroupID = parameter.GroupID,
                                Key = parameter.Key,
                                LanguageID = parameter.LanguageID
                            }
                        );

                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with event id 0 and then returns without rethrowing; the entries set to
                // unsuccessful make the caller use their defaults.
                DranonoIntSvcLog.LogException(new Exception("Exception occurred during LocalizeMultipleMessages, details: " + ex.ToString()), 0);
                
                foreach (LocalizeMessageResults keyValuePair in individualResults)
                {
                    keyValuePair.Successful = false;
                }
            }

            return individualResults;
        }

        #endregion



        #region Utility/helper functions

        /// <summary>
        /// Leaves every flag false for a mixed batch in which all language ids are set, which sends
        /// the batch to the service. The comparison with the test and English ids is exact, so
        /// "English" in a list counts as a real language, unlike the single-message path, which
        /// ignores case.
        /// </summary>
        private static void ValidateParametersForMultipleMessages(List<LocalizeMessageParameters> parameters,
                                                                out bool bLanguageIDMissingForOneOrMoreParameters,
                                                                out bool bLanguageIDIsTestForAllParameters,
                                                                out bool bLanguageIDisEnglishForAllParameters)
        {
            bLanguageIDMissingForOneOrMoreParameters = false;
            bLanguageIDIsTestForAllParameters = false;
            bLanguageIDisEnglishForAllParameters = false;


            // This check runs first, so a missing id wins even when every other item is test or
            // English.
            int iLanguageIDMissingParameterCount = parameters.Where(x => string.IsNullOrEmpty(x.LanguageID)).Count();
            if (iLanguageIDMissingParameterCount > 0)
            {
                 bLanguageIDMissingForOneOrMoreParameters = true;
                 return;
             }

            var testMessages = parameters.Where(x => x.LanguageID == TEST_LANGUAGE_ID);
            if (testMessages.Count() == parameters.Count())
            {
                bLanguageIDIsTestForAllParameters = true;
                return;
            }

            var englishMessages = parameters.Where(x => x.LanguageID == ENGLISH_LANGUAGE_ID);
            if (englishMessages.Count() == parameters.Count())
            {
                bLanguageIDisEnglishForAllParameters = true;
                return;
            }
        }

        /// <summary>
        /// Compares the language id ignoring case. Null or empty returns true with bSuccessful
        /// false; "English" returns true with bSuccessful true; "Test" also sets
        /// bIsTestLocalization. Any other id returns false, leaving bSuccessful true and
        /// bIsTestLocalization false.
        /// </summary>
        private static bool UseMessageDefaultValue(string sDefaultValue, string LanguageID, out bool bSuccessful, out bool bIsTestLocalization)
        {
            bool bUseMessageDefaultValue = false;
            bSuccessful = true;
            bIsTestLocalization = false;

            if (string.IsNullOrEmpty(LanguageID))
            {
                bSuccessful = false;
                bUseMessageDefaultValue = true;
            }
            else if (LanguageID.ToUpper() == ENGLISH_LANGUAGE_ID.ToUpper())
            {
                bSuccessful = true;
                bUseMessageDefaultValue = true;
            }
            else if (LanguageID.ToUpper() == TEST_LANGUAGE_ID.ToUpper())
            {
                bSuccessful = true;
                bUseMessageDefaultValue = true;
                bIsTestLocalization = true;
            }


            return bUseMessageDefaultValue;
        }


        /// <summary>
        /// Takes the flags from UseMessageDefaultValue. For test, a default of "Save" becomes
        /// "!##!_Save"; otherwise the default is returned unchanged with the given success flag.
        /// </summary>
        private static LocalizeMessageResults GenerateMessageResultUsingDefaultValue(bool bSuccessful, bool bIsTestLocalization, string defaultValue)
        {

            // If we know value is "English" or TEST, we use the default values, and send successful back to user
            LocalizeMessageResults result = new LocalizeMessageResults()
            {
                Successful = bSuccessful,
                LocalizedValue = bIsTestLocalization ? "!##!_" + defaultValue : defaultValue
            };

            return result;

        }

        #endregion
    }
}
