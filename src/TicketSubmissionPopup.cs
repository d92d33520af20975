/*
 * Collects name, email, subject and body from input fields, builds a JSON ticket request by string
 * joining and posts it with a basic Authorization header. SubmitTicket starts the send only when
 * all four fields display text. SendTicket closes the popup on success. On error it spawns a
 * simple okay popup with a translated failure message and leaves this popup open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Quavarel.UI;
using Quavarel.Managers;

public class TicketSubmissionPopup : UIPopupBase
{
	//-----------------------------------------------------------------------------------
	// Variables
	//-----------------------------------------------------------------------------------

	private const string TicketUrl = "https://support.example/api/v2/tickets.json";
	private const string SubmitterId = "0000000000";

	public InputField emailField;
	public InputField ticketField;
	public InputField subjectField;
	public InputField nameField;


	//-----------------------------------------------------------------------------------
	// Implementation
	//-----------------------------------------------------------------------------------
	public void SubmitTicket()
	{
		// The check reads each field's displayed text component, while SendTicket reads each
		// field's text property.
		if( !string.IsNullOrEmpty( ticketField.textComponent.text ) && !string.IsNullOrEmpty( emailField.textComponent.text ) && !string.IsNullOrEmpty( subjectField.textComponent.text ) && !string.IsNullOrEmpty( nameField.textComponent.text ) )
		{
			StartCoroutine( SendTicket() );
		}
	} // End SubmitTicket

	//-----------------------------------------------------------------------------------
	private IEnumerator SendTicket()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "Basic " + KoSingletonManager<CatCryptography>.Get.Decryptor.Decrypt( "" );
		headers["Content-Type"] = "application/json";

		// Every value is escaped before concatenation, because an unescaped quote would end its
		// JSON string early and break the body.
		string name = EscapeJson( nameField.text );
		string subject = EscapeJson( subjectField.text );
		string email = EscapeJson( emailField.text );
		string ticket = EscapeJson( ticketField.text );

		// submitter_id is inserted without quotes, so it is sent as a JSON number.
		string postData = "{\"ticket\": {\"requester\": {\"name\": \"" + name + "\", \"email\": \"" + email + "\"}, \"submitter_id\": " + SubmitterId + ", \"subject\": \"" + subject + "\", \"comment\": { \"body\": \"" + ticket + "\" }}}";

		// Supplying a body makes WWW send a POST, and the coroutine resumes once the request
		// finishes.
		WWW request = new WWW( TicketUrl, Encoding.UTF8.GetBytes( postData ), headers );
		yield return request;

		// Any non-empty error counts as failure. The response text is only logged on success.
		if( !string.IsNullOrEmpty( request.error ) )
		{
			print( request.error );
			Manager.Spawn( "ui_popup_simple_okay", CatLocalizationManager.Get.Translate( "ticket_failed_title" ), CatLocalizationManager.Get.Translate( "ticket_failed_desc" ) );
		}
		else
		{
			Debug.Log( request.text );
			AnimateAndClose();
		}
	} // End SendTicket

	//-----------------------------------------------------------------------------------
	private static string EscapeJson( string value )
	{
		// Null and empty both return an empty string, so the JSON gets "" for that value.
		if( string.IsNullOrEmpty( value ) )
			return string.Empty;

		StringBuilder sb = new StringBuilder( value.Length );
		foreach( char c in value )
		{
			switch( c )
			{
				// Quote and backslash must be escaped inside a JSON string, and newline, carriage
				// return and tab get their short escape forms.
				case '"': sb.Append( "\\\"" ); break;
				case '\\': sb.Append( "\\\\" ); break;
				case '\n': sb.Append( "\\n" ); break;
				case '\r': sb.Append( "\\r" ); break;
				case '\t': sb.Append( "\\t" ); break;
				default:
					if( c < ' ' )
						sb.Append( "\\u" ).Append( ( (int)c ).ToString( "x4" ) );
					else
						sb.Append( c );
					break;
			}
		}
		return sb.ToString();
	} // End EscapeJson
}
