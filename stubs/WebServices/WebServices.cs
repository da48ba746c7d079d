// Stand-in for the weather, translation and chef web services that src/SOAP.cs calls at fixed URIs:
// the bot reaches it as its HTTP proxy, which routes the absolute URIs by path.
// Usage: WebServices [url], http://127.0.0.1:8080 when none is given.
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Quabeto.WebServices
{
	public class WebServices
	{
		private const string Namespace = "http://webservices.example/webservices/";

		public static void Main(string[] args)
		{
			WebApplication app = WebApplication.CreateBuilder().Build();
			app.MapPost("/services/worldweather/weather.asmx", Weather);
			app.MapPost("/services/translate/translate.asmx", Translate);
			app.MapPost("/bork.asmx/CHEF", Chef);
			app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:8080");
		}

		// get<City>Temperature, the city named by the SOAPAction
		private static async Task Weather(HttpContext Context)
		{
			string action = Context.Request.Headers["SOAPAction"];
			string city = Regex.Match(action, "/get(.*)Temperature$").Groups[1].Value;
			Hashtable temperatures = ReadTable("weather.txt");
			if (!temperatures.Contains(city))
				await Fault(Context, "Unknown city " + city);
			else
				await Answer(Context, String.Format("<get{0}TemperatureResponse xmlns=\"{1}\"><get{0}TemperatureResult>{2}</get{0}TemperatureResult></get{0}TemperatureResponse>", city, Namespace, temperatures[city]));
		}

		// Word by word from the pair's dictionary, keeping the words it lacks
		private static async Task Translate(HttpContext Context)
		{
			XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(await new StreamReader(Context.Request.Body).ReadToEndAsync());
			string language = xdoc.GetElementsByTagName("Language")[0].InnerText;
			string text = xdoc.GetElementsByTagName("Text")[0].InnerText;
			if (!Regex.IsMatch(language, "^[a-z]{2}_[a-z]{2}$") || !File.Exists(DataFile(language + ".txt")))
			{
				await Fault(Context, "Unknown language pair " + language);
				return;
			}

			Hashtable dictionary = ReadTable(language + ".txt");
			string[] words = text.Split(' ');
			for (int i = 0; i < words.Length; i++)
				words[i] = (string)dictionary[words[i].ToLower()] ?? words[i];
			await Answer(Context, String.Format("<TranslateResponse xmlns=\"{0}\"><TranslateResult>{1}</TranslateResult></TranslateResponse>", Namespace, SecurityElement.Escape(String.Join(" ", words))));
		}

		// The form field Chef in Swedish Chef speech
		private static async Task Chef(HttpContext Context)
		{
			IFormCollection form = await Context.Request.ReadFormAsync();
			string text = form["Chef"];
			text = Regex.Replace(text, @"\bthe\b", "zee");
			text = Regex.Replace(text, @"\bThe\b", "Zee");
			text = Regex.Replace(text, "an", "un");
			text = Regex.Replace(text, "au", "oo");
			text = text.Replace('w', 'v').Replace('W', 'V');
			text = Regex.Replace(text, @"i\b", "ee") + " Bork Bork Bork!";

			await Reply(Context, "<string xmlns=\"http://chef.example/\">" + SecurityElement.Escape(text) + "</string>");
		}

		private static Task Answer(HttpContext Context, string Body)
		{
			return Reply(Context, "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + Body + "</soap:Body></soap:Envelope>");
		}

		private static Task Reply(HttpContext Context, string Xml)
		{
			Context.Response.ContentType = "text/xml; charset=utf-8";
			return Context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Xml);
		}

		private static Task Fault(HttpContext Context, string Message)
		{
			Context.Response.StatusCode = 500;
			return Answer(Context, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(Message) + "</faultstring></soap:Fault>");
		}

		private static string DataFile(string Name)
		{
			return Path.Combine(AppContext.BaseDirectory, Name);
		}

		// Lines of "key<tab>value"
		private static Hashtable ReadTable(string Name)
		{
			Hashtable table = new Hashtable();
			foreach (string line in File.ReadAllLines(DataFile(Name)))
			{
				string[] fields = line.Split('\t');
				if (fields.Length == 2)
					table[fields[0]] = fields[1];
			}
			return table;
		}
	}
}
