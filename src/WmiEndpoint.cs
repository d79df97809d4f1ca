namespace Endpoint
{
    using System;
    using System.Management;

    /// <summary>
    /// Runs a WMI query and checks one property of the first returned object against UpResult,
    /// ErrorResult and a numeric range, in that order.
    /// </summary>
    public class WmiEndpoint : IEndpoint
    {
        #region Implementation of IEndpoint

        /// <summary>
        /// A name to identify the this endpoint, for use in logs.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of reult of last GetStatus() attempt.
        /// </summary>
        public string StatusDescription { get; protected set; }

        /// <summary>
        /// Machine the WMI query is performed on.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// WMI query string.
        /// </summary>
        public string ObjectQueryString { get; set; }

        /// <summary>
        /// Username to make the connection to the WMI object with.  If left blank, passed in credentials are not used.
        /// </summary>
        public string ConnectionUsername { get; set; }

        /// <summary>
        /// Password to make the connection to the WMI object with.  If left blank, passed in credentials are not used.
        /// </summary>
        public string ConnectionPassword { get; set; }

        /// <summary>
        /// Name of the object property from the WMI object query which contains the value used based on Minimum and MaximumThresholds.
        /// </summary>
        public string ResultPropertyName { get; set; }

        /// <summary>
        /// Expected result value of Result Property that indicates an error state.  Example: "Disabled".
        /// </summary>
        public string ErrorResult { get; set; }

        /// <summary>
        /// Expected result value of Result Property that indicates an error if doesn't match value.  Example: "Active"
        /// </summary>
        public string UpResult { get; set; }

        /// <summary>
        /// Minimum value allowed from WMI ResultPropertyName.  Between MinimumThreshold and MaximumThreshold indicate a success status.
        /// </summary>
        public double MinimumThreshold { get; set; }

        /// <summary>
        /// Maximum value allowed from WMI ResultPropertyName.  Between MinimumThreshold and Maximum Threshold indicate a success status.
        /// </summary>
        public double MaximumThreshold { get; set; }

        public WmiEndpoint()
        {
            // These extremes mean no threshold; the numeric check only runs when at least one of
            // them has been changed.
            MinimumThreshold = double.MinValue;
            MaximumThreshold = double.MaxValue;
        }

        public Status GetStatus()
        {

            ConnectionOptions options = new ConnectionOptions();
            // Credentials are only applied when both are set; otherwise the connection uses the
            // current process identity.
            if (!string.IsNullOrEmpty(ConnectionUsername) && !string.IsNullOrEmpty(ConnectionPassword))
            {
                options.Username = ConnectionUsername;
                options.Password = ConnectionPassword;
            }

            ManagementScope ms;
            try
            {
                // MachineName is passed as the scope path.
                ms = new ManagementScope(MachineName, options);
            }
            catch (Exception ex)
            {
                // {1} is MachineName and {0} the exception message.
                StatusDescription = string.Format("Management Scope for MachineName \"{1}\" Failed : \"{0}\"", ex.Message, MachineName);
                return Status.Error;
            }

            ObjectQuery objQuery;
            try
            {
                objQuery = new ObjectQuery(ObjectQueryString);
            }
            catch (Exception ex)
            {
                StatusDescription = string.Format("ObjectQuery initialization \"{1}\" Failed : \"{0}\"", ex.Message, ObjectQueryString);
                return Status.Error;
            }

            ManagementObjectSearcher msSearch;
            try
            {
                msSearch = new ManagementObjectSearcher(ms, objQuery);
            }
            catch (Exception ex)
            {

                StatusDescription = string.Format("Building Query failed : \"{0}\"", ex.Message);
                return Status.Error;
            }

            ManagementObjectCollection queryCollection;
            try
            {
                // The scope connects here if needed, so connection and access failures are
                // reported as Unreachable, while an empty result is reported as Error.
                queryCollection = msSearch.Get();
                if (queryCollection.Count == 0)
                {
                    StatusDescription = string.Format("Query returned 0 results : \"{0}\"", ObjectQueryString);
                    return Status.Error;
                }
            }
            catch (Exception ex)
            {
                StatusDescription = "Error retrieving results. Exception: " + ex.Message;
                return Status.Unreachable;
            }

            ManagementObject result = null;
            // Only the first object is examined; any further results are ignored.
            foreach (ManagementObject managementObject in queryCollection)
            {
                result = managementObject;
                break;
            }

            if (result == null)
            {
                StatusDescription = "Problem accessing first result object";
                return Status.Error;
            }

            object propertyResultObject;
            try
            {
                // A property name the class does not have makes the indexer throw, which is
                // reported as Error.
                propertyResultObject = result[ResultPropertyName];
            }
            catch (Exception ex)
            {
                StatusDescription = string.Format("Error retrieving result property \"{0}\".  Exception: {1}", ResultPropertyName, ex.Message);
                return Status.Error;
            }


            if (propertyResultObject == null)
            {
                StatusDescription = string.Format("Result value was null for property \"{0}\".", ResultPropertyName);
                return Status.Error;
            }

            // The value is checked as its string form, so numbers are formatted with the current
            // culture.
            return GetStatus(propertyResultObject.ToString());
        }

        /// <summary>
        /// Checks run in order and the first failure wins: an exact, case-sensitive UpResult match,
        /// then ErrorResult, then the numeric range.
        /// </summary>
        protected virtual Status GetStatus(string resultValueString)
        {
            if (!string.IsNullOrEmpty(UpResult) && UpResult != resultValueString)
            {
                StatusDescription = string.Format("Result for property \"{0}\" was not expected value. Expected \"{1}\" but was \"{2}\"",
                                    ResultPropertyName, UpResult ?? "(NULL)", resultValueString);
                return Status.Error;
            }

            // Only reached when UpResult is empty or matched, so setting both to the same value
            // always fails here.
            if (!string.IsNullOrEmpty(ErrorResult) && ErrorResult == resultValueString)
            {
                StatusDescription = string.Format("Result for property \"{0}\" was error value - \"{1}\"",
                                    ResultPropertyName, resultValueString);
                return Status.Error;
            }

            // See if we need to do a numeric check on the value of the result.
            if (MinimumThreshold != double.MinValue || MaximumThreshold != double.MaxValue)
            {
                // Check to make sure the value returned can be converted to a floating-point number.
                double convertedResultValue;
                // Parsing uses the current culture. Example: with Minimum 10 and Maximum 90, "95"
                // fails, "abc" fails and "50", "10" and "90" pass, because both bounds are
                // inclusive.
                if (double.TryParse(resultValueString, out convertedResultValue))
                {
                    if (convertedResultValue < MinimumThreshold)
                    {
                        StatusDescription = string.Format("Result for property \"{0}\" was less then threshold - {1} < {2}",
                                            ResultPropertyName, convertedResultValue, MinimumThreshold);
                        return Status.Error;
                    }
                    if (convertedResultValue > MaximumThreshold)
                    {
                        StatusDescription = string.Format("Result for property \"{0}\" was more then threshold - {1} > {2}",
                                            ResultPropertyName, convertedResultValue, MaximumThreshold);
                        return Status.Error;
                    }
                }
                else
                {
                    StatusDescription = string.Format("Result for property \"{0}\" was not a number - \"{1}\"", ResultPropertyName, resultValueString);
                    return Status.Error;
                }
            }

            // On success the raw property value becomes the description.
            StatusDescription = resultValueString;
            return Status.Up;
        }

        #endregion
    }
}
