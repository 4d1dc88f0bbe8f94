/*
 * Carries, unchanged after construction, the model an event concerns, the user action behind it
 * and its result, an untyped object the handler must cast.
 */
using System;

using Galdetor.Data;

namespace Galdetor.Framework
{
	public class BoilerEventArgs : System.EventArgs
	{
		private ModelIdentifier modelIdentifier;
		private UserAction userAction;
		private object result;
		
		public BoilerEventArgs(ModelIdentifier modelIdentifier, UserAction userAction, object result)
		{
				this.modelIdentifier = modelIdentifier;
				this.userAction = userAction;
				this.result = result;
		}
		
		public ModelIdentifier ModelIdentifier
		{
			get { return modelIdentifier; }
		}
		
		public UserAction UserAction
		{
			get { return userAction; }
		}
		
		public object Result
		{
			get { return result; }
		}
	}
}
