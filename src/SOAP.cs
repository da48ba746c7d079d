/*
 * Calls remote web services over HTTP and returns their answers as plain strings. Weather posts a
 * hand-built SOAP envelope and reads back the result element. Translate maps its command names to
 * language-pair codes for ToAny, while ToSwedish posts a form to a separate service.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Specialized;

namespace Quabeto.SOAP
{
	public class Weather
	{
		private const string URI = "http://www.webservices.example/services/worldweather/weather.asmx";

		public Weather()
		{
		}

		/// <summary>
		/// The city name is spliced into the operation name itself, so "Paris" sends
		/// getParisTemperature in both the SOAPAction header and the body and reads back
		/// getParisTemperatureResult. If that element is absent, indexing gives null and InnerXml
		/// throws, which the caller reports.
		/// </summary>
		public string GetWeather(string City)
		{
			WebClient wc = new WebClient();
			wc.Headers.Add("Content-Type", "text/xml; charset=utf-8");
			wc.Headers.Add("SOAPAction", String.Format("http://webservices.example/webservices/get{0}Temperature", City));

			string SOAPMessage = String.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Body><get{0}Temperature xmlns=""http://webservices.example/webservices/"" /></soap:Body></soap:Envelope>", City);

			byte[] requestBytes = Encoding.ASCII.GetBytes(SOAPMessage);

			// Upload the SOAP message using the WebClient.
			byte[] responseArray = wc.UploadData(URI, "POST", requestBytes);

			// The response is decoded as ASCII before it is parsed.
			string result = Encoding.ASCII.GetString(responseArray);
			
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(result);
			return xmlDoc.GetElementsByTagName(String.Format("get{0}TemperatureResult", City))[0].InnerXml;
		}
	}//Weather

	public partial class Translate
	{
		private const string URI = "http://www.webservices.example/services/translate/translate.asmx";

		public Translate()
		{
		}

		public static string ToFrench(string Text)
		{
            return ToAny("en_fr", Text);
		}

		public static string ToGerman(string Text)
		{
            return ToAny("en_de", Text);
		}

		public static string ToSpanish(string Text)
		{
            return ToAny("en_es", Text);
		}

		/// <summary>
		/// Takes "&lt;pair&gt; &lt;text&gt;"; e.g. "de_en guten Tag" gives the pair de_en and the
		/// text "guten Tag". Without a space it returns "", which callers treat as nothing to send.
		/// </summary>
		public static string ToAny(string Text)
		{
			int SpaceIndex = Text.IndexOf(" ");
			if (SpaceIndex == -1)
				return "";
			string Language = Text.Substring(0, SpaceIndex);
			string ToTranslate = Text.Substring(SpaceIndex+1);
            return ToAny(Language, ToTranslate);
		}

		public static string FromGerman(string Text)
		{
            return ToAny("de_en", Text);
		}

		public static string ToJapanese(string Text)
		{
			return ToAny("en_ja", Text);
		}

		public static string ToSwedish(string Text)
		{
            // Bork
			NameValueCollection text = new NameValueCollection ();
			text.Add ("Chef", Text);
			WebClient wc = new WebClient ();
			string URI = "http://chef.example/bork.asmx/CHEF";
			// Errors are returned as message text instead of being thrown, so callers post them
			// just like a translation.
			try
			{
				byte [] responseArray = wc.UploadValues (URI,"POST", text);
			
				XmlDocument xmlDoc = new XmlDocument ();
				xmlDoc.LoadXml(Encoding.UTF8.GetString(responseArray));
				return xmlDoc.GetElementsByTagName("string")[0].InnerXml;
			}
			catch (Exception e)
			{
				return String.Format("An error occurred trying to translate: {0}", e.Message);
			}
		}
	}
}// namespace Quabeto.SOAP
