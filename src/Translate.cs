/*
 * Sends one SOAP Translate request for a language pair and text with a WebClient, and returns the
 * text of the first TranslateResult element in the reply. Any failure, from the request or from
 * reading the reply, comes back as an error sentence rather than an exception.
 */
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Quabeto.SOAP
{
	public partial class Translate
	{
		//Language is a pair such as en_fr
		public static string ToAny(string Language, string Text)
		{
			WebClient wc = new WebClient();
			wc.Headers.Add("Content-Type", "text/xml; charset=utf-8");
			wc.Headers.Add("SOAPAction", "http://webservices.example/webservices/Translate");

			// Both values are escaped, so a text with < or & still gives a well-formed envelope.
			string SOAPMessage = String.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Body><Translate xmlns=""http://webservices.example/webservices/""><Language>{0}</Language><Text>{1}</Text></Translate></soap:Body></soap:Envelope>", SecurityElement.Escape(Language), SecurityElement.Escape(Text));

			try
			{
				// The tests route this post through WebRequest.DefaultWebProxy to the WebServices
				// service, which answers an unknown pair with status 500; UploadData then throws,
				// and the catch below handles it.
				byte[] responseArray = wc.UploadData(URI, "POST", Encoding.UTF8.GetBytes(SOAPMessage));

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(Encoding.UTF8.GetString(responseArray));
				// If the reply has no TranslateResult, the indexer gives null and InnerText
				// throws, which also ends in the catch.
				return xmlDoc.GetElementsByTagName("TranslateResult")[0].InnerText;
			}
			catch (Exception e)
			{
				// The caller gets a sentence it can send on; WebServiceTests expects this exact
				// prefix.
				return String.Format("An error occurred trying to translate: {0}", e.Message);
			}
		}
	}
}
