/*
 * Carries one push notification (session, message, type) and turns it into XML text and back with
 * XmlSerializer. Before deserializing, a Type element whose text is not a name in
 * PushNotificationType is rewritten to Default, so input with an unknown type still parses.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DalleZo.PushNotifications.Contract
{
	public class PushNotification
	{
		[DataMember]
		public Guid SessionId { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public PushNotificationType Type { get; set; }

		public string Serialize()
		{
			XmlSerializer serializer = new XmlSerializer(GetType());

			TextWriter writer = new StringWriter();
			serializer.Serialize(writer, this);

			return writer.ToString();
		}

		public static PushNotification Deserialize(string pushNotification)
		{
			SanitazePushNotificationType(ref pushNotification);
			XmlSerializer serializer = new XmlSerializer(typeof(PushNotification));

			TextReader reader = new StringReader(pushNotification);
			return (PushNotification)serializer.Deserialize(reader);
		}

		/// <summary>
		/// Only the first &lt;Type&gt; and first &lt;/Type&gt; are located, and the inner text is
		/// matched case-sensitively against enum names. For example, "1" or "default" both become
		/// Default, and every identical tag in the string is replaced.
		/// </summary>
		private static void SanitazePushNotificationType(ref string pushNotification)
		{
			var openTag = "<Type>";
			var closeTag = "</Type>";
			var replaceValue = openTag+ PushNotificationType.Default.ToString() + closeTag;

			var openTagIndex = pushNotification.IndexOf(openTag);
			var closeTagIndex = pushNotification.IndexOf(closeTag);
			if (openTagIndex != -1 && closeTagIndex != -1)
			{
				// Moves past the opening tag so Substring returns only the inner value.
				openTagIndex += openTag.Length;

				var enumValue = pushNotification.Substring(openTagIndex, closeTagIndex - openTagIndex);
				if (!Enum.IsDefined(typeof(PushNotificationType), enumValue))
				{
					var wrongTagValue = openTag + enumValue + closeTag; 
					pushNotification = pushNotification.Replace(wrongTagValue, replaceValue);
				}
			}
		}
	}
}
