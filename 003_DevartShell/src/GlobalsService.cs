using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Devart.Shell
{
	/// <summary>
	/// A service that sustains and manages global variables.
	/// </summary>
	public class GlobalsService : IGlobalsService, IService
	{
		/// <summary>
		/// Keys compare as strings. A null name throws from the Hashtable.
		/// </summary>
		private Hashtable variables;
		/// <summary>
		/// Creates a new instance of the class.
		/// </summary>
		public GlobalsService()
		{
			variables = new Hashtable();
		}
		/// <summary>
		/// Get or sets a global variable.
		/// </summary>
		/// <param name="variableName">The variable name.</param>
		/// <value>The variable structure for storing.</value>
		public object this[string variableName]
		{
			get
			{
				// Reading a missing name throws, so check GetVariableExists first. A name that was
				// set to null exists and reads as null.
				if (variables.ContainsKey(variableName))
					return variables[variableName];
				else
					throw new System.ArgumentException(string.Format(
						CultureInfo.CurrentCulture, "Variable {0} does not exist.", variableName));
			}
			set
			{
				// Adds the variable, or overwrites it if it already exists.
				variables[variableName] = value;
			}
		}
		/// <summary>
		/// Returns bool value of existance of the global variable.
		/// </summary>
		/// <param name="variableName">The variable name.</param>
		public bool GetVariableExists(string variableName)
		{
			return variables.ContainsKey(variableName);
		}
		/// <summary>
		/// Returns all names of created variables.
		/// </summary>
		public string[] GetVariableNames()
		{
			// A snapshot of the names at this moment, in no defined order.
			string[] keys = new string[variables.Count];
			variables.Keys.CopyTo(keys, 0);
			return keys;
		}
		/// <summary>
		/// Returns the persistence of a variable:
		/// whether it exists after a session closes
		/// or it is erased.
		/// </summary>
		/// <param name="variableName">The variable name.</param>
		public virtual bool GetVariablePersists(string variableName)
		{
			// The base class never persists variables. Derived classes may override this.
			return false;
		}
		/// <summary>
		/// Sets the persistence of a variable
		/// ( whether it exists after a session closes or it is erased ).
		/// </summary>
		/// <param name="variableName">The variable name.</param>
		/// <param name="value">The flag value.</param>
		public virtual void SetVariablePersists(string variableName, bool value)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Unloads service.
		/// </summary>
		public virtual void Unload()
		{
			// Safe to call twice. Any other member throws after Unload.
			if (variables != null)
			{
				variables.Clear();
				variables = null;
			}
		}
	}
}
