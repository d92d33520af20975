/*
 * Parses enums by logging and falling back to a default instead of throwing, and trims leading
 * logging frames from stack traces.
 */
using Quavarel;
using System;
using System.Collections.Generic;
using UnityEngine;


public static class StringTools
{
	public static TEnum ParseEnum< TEnum>( string enumString, TEnum? fallback = null ) where TEnum : struct, IComparable, IConvertible, IFormattable
	{
		// Null, empty or unparsable input returns the fallback, or the enum default if none is
		// given, after logging an error; Enum.Parse is case-sensitive and also accepts numeric
		// strings.
		TEnum rv = fallback ?? default( TEnum );
		if( string.IsNullOrEmpty( enumString ) )
		{
			Logger.Error( string.Format( "Can not parse null string as {0} enum", typeof( TEnum ) ) );
		}
		else
		{
			try
			{
				rv = ( TEnum )Enum.Parse( typeof( TEnum ), enumString );
			}
			catch (Exception)
			{
				Logger.Error( string.Format( "'{0}' did not parse as a {1} enum", enumString, typeof( TEnum ) ) );
			}
		}
		return rv;
	}
	
	/// <summary>
	/// Silent variant: it returns false with the default value and logs nothing.
	/// </summary>
	public static bool TryParseEnum<TEnum>( string enumString, out TEnum enumValue )
	{
		bool success = false;
		enumValue = default( TEnum );
		if( string.IsNullOrEmpty( enumString ) )
		{
			success = false;
		}
		else
		{
			try
			{
				enumValue = ( TEnum )Enum.Parse( typeof( TEnum ), enumString );
				success = true;
			}
			catch
			{
				success = false;
			}
		}
		return success;
	}

	public static TEnum ParseEnum<TEnum>( Dictionary< string, string > sheetData, string key )
	{
		TEnum rv = default( TEnum );
		string sValue;
		// A missing key or an unparsable value logs an error and returns the enum default.
		if( sheetData.TryGetValue( key, out sValue ) )
		{
			try
			{
				rv = ( TEnum )Enum.Parse( typeof( TEnum ), sValue );
			}
			catch (Exception)
			{
				Logger.Error( string.Format( "{0} did not parse as a {1} enum", sValue, typeof( TEnum ) ) );
			}
		}
		else
		{
			Logger.Error( string.Format( "Dictionary did not contain key {0}", key ) );
		}
		return rv;
	}

	/**
	 * Removes the leading stack trace entries that come from
	 * the logging functions that we don't want to show up.
	 */
	public static string CleanStackString( string stackTrace )
	{
		// Drops lines from the top while each starts with one of the three logger prefixes and
		// stops at the first other line; a trace starting with Logger:Error and then Game:Update
		// keeps everything from Game:Update on.
		List< string > splitDate = new List< string >( stackTrace.Split( '\n') );
		bool ok = true;
		while( ok && splitDate.Count > 0 ) {
			string line = splitDate[ 0 ];
			ok = false;
			if( line.StartsWith( "UnityEngine.Debug:LogError" ) ) {
				splitDate.RemoveAt( 0 );
				ok = true;
			} else if( line.StartsWith( "UnityLogger:Error" ) ) {
				splitDate.RemoveAt( 0 );
				ok = true;
			} else if( line.StartsWith("Logger:Error" ) ) {
				splitDate.RemoveAt( 0 );
				ok = true;
			}
		}
		string result = string.Empty;
		// Rejoins the lines with newlines and no trailing newline; an empty trace gives an empty
		// string.
		for( int i = 0; i < splitDate.Count; ++i )
		{
			if( i < splitDate.Count - 1 )
			{
				result += splitDate[ i ] + "\n";
			}
			else
			{
				result += splitDate[ i ];
			}
		}
		return result;
	}

}
