/*
 * Holds one push message as sender, title, body and a copy of its data pairs. It is built from a
 * Firebase RemoteMessage, from given values or from the JSON that serialize writes. serialize and
 * the string constructor use the same keys From, Title, Body and Data, so a message can be saved
 * as text and rebuilt.
 */
using System;
using Firebase.Messaging;
using System.Collections.Generic;

using System.Json;

namespace CalsaBex
{
	public class FirebaseMessage
	{
		public readonly String From;
		public readonly String Title;
		public readonly String Body;

		public readonly Dictionary<string, string> Data = new Dictionary<String, String>();

		/// <summary>
		/// A notification payload wins; otherwise title and body come from the data keys "title"
		/// and "msg". With neither, Title and Body stay null. The data pairs are copied either way.
		/// </summary>
		public FirebaseMessage(RemoteMessage messageImpl)
		{
			From = messageImpl.From;
			if (messageImpl.GetNotification() != null) {
				Title = messageImpl.GetNotification().Title;
				if (Title == null) {
					Title = "";
				}
				Body = messageImpl.GetNotification().Body;
				if (Body == null) {
					Body = "";
				}
			}
			else if (messageImpl.Data != null) {
				// An absent key reads null here, and the fallback then sets an empty string.
				Title = messageImpl.Data.ContainsKey ("title") ? messageImpl.Data ["title"] : null;
				if (Title == null) {
					Title = "";
				}
				Body = messageImpl.Data.ContainsKey ("msg") ? messageImpl.Data ["msg"] : null;
				if (Body == null) {
					Body = "";
				}
			}
			if (messageImpl.Data != null) {
				foreach (KeyValuePair <String, String> item in messageImpl.Data) {
					Data.Add (item.Key, item.Value);
				}
			}
		}

		public FirebaseMessage(string serializedFirebaseMessage) {
			var message = (JsonObject) JsonObject.Parse(serializedFirebaseMessage);
			From = (string) message["From"];
			Title = (string) message["Title"];
			Body = (string) message["Body"];
			var jsonData = (JsonObject) message["Data"];

			foreach(KeyValuePair<String, JsonValue> entry in jsonData) {
				Data.Add (entry.Key, (string) entry.Value);
			}
		}

		public FirebaseMessage(String from, String title, String body, Dictionary<string, String> data) {
			From = from;
			Title = title;
			Body = body;
			foreach(KeyValuePair<String, String> item in data) {
				Data.Add(item.Key, item.Value);
			}
		}

		public string serialize() {
			var serializedMessage = new JsonObject ();
			serializedMessage.Add ("From", From);
			serializedMessage.Add ("Title", Title);
			serializedMessage.Add ("Body", Body);
			var serializedData = new JsonObject ();
			foreach(KeyValuePair<String, String> item in Data) {
				serializedData.Add (item.Key, item.Value);
			}
			serializedMessage.Add ("Data", serializedData);

			return serializedMessage.ToString ();
		}

		/// <summary>
		/// Trims the last two characters before closing the braces. Data {k: v} gives "...; {k:
		/// v}]"; empty Data drops " {" and gives "FirebaseMessage[f; t; b;}]".
		/// </summary>
		public override string ToString ()
		{
			String s = "FirebaseMessage[" + From + "; " + Title + "; "+  Body + "; {";
			foreach (KeyValuePair<string, string> item in Data) {
				s+= item.Key + ": " + item.Value + "; ";
			}
			s = s.Substring (0, s.Length - 2) + "}]";
			return s;
		}

	}
}
