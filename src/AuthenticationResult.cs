/*
 * Carries the outcome of a Facebook or Google sign-in from the UI to the auth manager. It holds
 * either an error text, optionally marked as cancelled by the user, or the user's ID, name and
 * email. A null error means success, so hasError is the test to make first.
 */
using System;

namespace CalsaBex
{
	public class AuthenticationResult
	{
		public static readonly String ERROR_INTERNET_DISCONNECTED_MSG = "No internet connection";

		public enum AuthenticationType
		{
			FACEBOOK, 
			GOOGLE
		};

		private String error;
		private bool cancelledByUser;

		private AuthenticationType type;

		private String id;
		private String name;
		private String email;

		public AuthenticationResult(AuthenticationType type, String error)
		{
			this.type = type;
			this.error = error;
			this.cancelledByUser = false;
		}


		public AuthenticationResult(AuthenticationType type, String error, bool cancelledByUser)
		{
			this.type = type;
			this.error = error;
			this.cancelledByUser = cancelledByUser;
		}

		public AuthenticationResult(AuthenticationType type, String id, String name, String email)
		{
			this.error = null;
			this.cancelledByUser = false;

			this.type = type;
			this.id = id;
			this.name = name;
			this.email = email;
		}

		/// <summary>
		/// An error-only constructor given a null error also reads as success, with null user
		/// fields.
		/// </summary>
		public bool hasError()
		{
			return (error != null);
		}

		public bool wasCancelledByUser()
		{
			return this.cancelledByUser;
		}

		public String getErrorString()
		{
			return error;
		}

		public AuthenticationType getType()
		{
			return this.type;
		}

		public String getUserID()
		{
			return this.id;
		}

		public String getUserName()
		{
			return this.name;
		}

		public String getUserEmail()
		{
			return this.email;
		}


	}
}
