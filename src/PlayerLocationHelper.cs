/*
 * Static coroutine that requests a JSON geolocation response over HTTP with the legacy WWW API and
 * copies the ip, city, region name and country code into static properties. Callers start
 * RunGeolocationSearch and poll searchCompleted, which is set false at the start and true after
 * the request ends, whether it succeeded, failed or returned unparseable text. Properties are not
 * cleared first, so any field not extracted keeps its value from an earlier run.
 */
using System.Collections;
using UnityEngine;

using SoltaVex.ThirdParty.LitJson;


public static class PlayerLocationHelper
{
    
    public static string ip { get; private set; }
    public static string city { get; private set; }
    public static string region { get; private set; }
    public static string country { get; private set; }
    public static bool searchCompleted { get; private set; }

    private static string _url = "https://freegeoip.net/json/";

    public static IEnumerator RunGeolocationSearch()
    {
        searchCompleted = false;

        WWW www = new WWW(_url);
        Debug.Log("Requesting ip location lookup [" + _url + "]...");
        // Suspends the coroutine until the request finishes.
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            if (!string.IsNullOrEmpty(www.text))
            {
                JsonData jsonData = null;
                // A parse failure is logged and leaves jsonData null, so none of the fields are
                // touched.
                try
                {
                    jsonData = JsonMapper.ToObject(www.text);
                }
                catch (System.Exception)
                {
                    jsonData = null;
                    Debug.LogError("Unexpected Location lookup response: " + www.text);
                }

                if (jsonData != null)
                {
                    // Each field is read in its own try block, so an entry that cannot be read or
                    // cast is logged and skipped without stopping the others.
                    try
                    {
                       ip = (string)jsonData["ip"];
                    }
                    catch (System.Exception)
                    {
                        Debug.LogError("Unable to extract ip from location lookup response: " + www.text);
                    }

                    try
                    {
                        city = (string)jsonData["city"];
                    }
                    catch (System.Exception)
                    {
                        Debug.LogError("Unable to extract city from location lookup response: " + www.text);
                    }

                    try
                    {
                        region = (string)jsonData["region_name"];
                    }
                    catch (System.Exception)
                    {
                        Debug.LogError("Unable to extract region from location lookup response: " + www.text);
                    }

                    try
                    {
                        country = (string)jsonData["country_code"];
                    }
                    catch (System.Exception)
                    {
                        Debug.LogError("Unable to extract country from location lookup response: " + www.text);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Received error: " + www.error + " -> Text: " + www.text);
        }
        searchCompleted = true;

        yield return null;
    }
}
