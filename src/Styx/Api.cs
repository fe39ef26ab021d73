/*
 * Sends an event code and optional string parameters to a remote API as a URL-encoded form POST,
 * using the LauncherApiUrl app setting or a built-in fallback address. The call waits for the
 * response, discards it, and writes any failure to the local log instead of throwing.
 */
using System;
using Seltalia.Util.LogSystem;

namespace Styx
{
	class Api
	{
        private static System.Text.Encoding ENCODING = System.Text.Encoding.UTF8;

        internal static void ApiLog( string code )
        {
            // The null binds directly to the params array, so paras arrives as null and no loP
            // fields are sent.
            ApiLog( code, null );
        }

        internal static void ApiLog( string code, params string[] paras )
        {
            try 
			{
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.HttpWebRequest request = ( System.Net.HttpWebRequest ) System.Net.WebRequest.Create( System.Configuration.ConfigurationManager.AppSettings[ "LauncherApiUrl" ] ?? "https://launcher01.example/api_svc" );
                request.Timeout = 9000;
                request.ReadWriteTimeout = 15000;
                request.KeepAlive = false;
                
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // For example, code "X" with paras {"a","b"} gives the body
                // action=log&loCode=X&loP0=a&loP1=b.
                sb.Append( "action=log&loCode=" ).Append( System.Web.HttpUtility.UrlEncode( code ) );
                if ( paras != null )
                {
	                for ( int i = 0; i < paras.Length; i++ )
                        sb.Append( "&loP" ).Append( i ).Append( '=' ).Append( System.Web.HttpUtility.UrlEncode( paras[ i ] ) );
                }

                request.Method = "POST";
                var encodedData = ENCODING.GetBytes( sb.ToString() );
                request.ContentLength = encodedData.Length;
                request.ContentType = "application/x-www-form-urlencoded";

                using ( System.IO.Stream stInput = request.GetRequestStream() )
	                stInput.Write( encodedData, 0, encodedData.Length );

                // The response must be fetched for the POST to complete; its body is never read.
                using ( request.GetResponse() ) { } // close after use
			}
			catch ( Exception e ) 
			{
                Logging.Error( "ApiLog: API logging failed:\r\n" + e.ToString() );
            }
        }
	}
}
