// Stand-in for Prime31.EtceteraAndroid (Prime31 Etcetera plugin for Android): the phone's e-mail
// composer. The mail it is given is written to persistentDataPath/outbox/mail-N.eml, with a copy
// of the attachment as it was at that moment (mail-N.attachment).
using System.IO;
using System.Text;
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		private static string OutboxPath
		{
			get { return Path.Combine(Application.persistentDataPath, "outbox"); }
		}

		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath = null)
		{
			Directory.CreateDirectory(OutboxPath);
			int number = Directory.GetFiles(OutboxPath, "mail-*.eml").Length + 1;
			string mailPath = Path.Combine(OutboxPath, "mail-" + number + ".eml");

			StringBuilder mail = new StringBuilder();
			mail.AppendLine("To: " + toAddress);
			mail.AppendLine("Subject: " + subject);
			mail.AppendLine("Content-Type: " + (isHTML ? "text/html" : "text/plain"));
			if (!string.IsNullOrEmpty(attachmentFilePath) && File.Exists(attachmentFilePath))
			{
				string copyPath = Path.Combine(OutboxPath, "mail-" + number + ".attachment");
				File.Copy(attachmentFilePath, copyPath, true);
				mail.AppendLine("Attachment: " + Path.GetFileName(attachmentFilePath) + " (copied to " + copyPath + ")");
			}
			mail.AppendLine();
			mail.Append(text);
			File.WriteAllText(mailPath, mail.ToString());
			Debug.Log("[EtceteraAndroid] E-mail to " + toAddress + " written to " + mailPath);
		}
	}
}
