/*
 * Maps URI strings to server objects and invokes members on them by name through reflection. Call
 * walks a dotted path of properties from the registered object, then looks for a method whose
 * parameters match the argument runtime types, falls back to overload binding on the values, and
 * last to a property indexed by the arguments. A missing URI, path or member and any exception
 * from the invoked member surface as MessageException.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Weldatix.Net.Internet.Server
{
	public class RPCServer
	{
        Hashtable serverMap = new Hashtable();

		public RPCServer()
		{
		}
		public void RegisterURI(object serverObj, string uri)
		{
            // Registering the same URI again replaces the earlier object.
            serverMap[uri] = serverObj;
		}

		/// <summary>
		/// Chiamata di metodo remoto tramite class server
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="methodPath"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public object Call(string uri, string methodPath, object[] args)
		{
			// Hashtable returns null for an unknown key, which becomes a MessageException.
			object server = serverMap[uri];
			if (server == null)
				throw new MessageException("Cannot find URI: "+uri);
			Type[] argsTypes = Type.EmptyTypes;
			if (args != null)
			{
				argsTypes = new Type[args.Length];
				for(int i= 0; i<args.Length; i++)
				{
					// A null argument has no runtime type, so it is typed as object; an exact
					// match then needs a parameter declared as object, and other cases are left to
					// FindMethodByArgs.
					if (args[i] != null)
						argsTypes[i] = args[i].GetType();
					else 
						argsTypes[i] = typeof(object);
				}
			}
			MethodInfo method = null;
			PropertyInfo prop = null;

			// Find the method
			string propName = methodPath;
			// Example: "Config.Save" reads property Config from the registered object and then
			// looks for Save on its value; a path with no dot reads no property.
			string[] props = propName.Split('.');
			for (int i= 0; i<props.Length-1; i++)
			{
				prop = server.GetType().GetProperty(props[i]);
				if (prop == null)
					throw new MessageException("Cannot find property path: "+uri+"."+propName);
				server = prop.GetValue(server, null);
			}
			propName = props[props.Length-1];
			try 
			{
				// Exact match on name and argument types; an ambiguous match throws, is swallowed
				// here and leaves method null.
				method = server.GetType().GetMethod(propName,argsTypes);
			}
			catch (Exception e) 
			{
			}
			// Tried only when args is not null; the default binder also accepts widening
			// conversions and null for reference-type parameters.
			if (method == null && args != null)
				method = FindMethodByArgs(server.GetType(), propName, args);
			if (method == null)
			{
				try 
				{
					// Last resort: a property with index parameters of these types, read with args
					// as the index values; with no args this is a plain property read.
					prop = server.GetType().GetProperty(propName,argsTypes);
				}
				catch (Exception e) 
				{
				}
			}
			if ((method == null) && (prop == null))
			{
				// Builds the type list for the error text; example: arguments (5, "x") give
				// "Int32,String".
				string argsStr = "";
				if (argsTypes != null)
					for(int i= 0; i<argsTypes.Length; i++)
					{
						if (argsStr != "")
							argsStr = argsStr+",";
						argsStr = argsStr+argsTypes[i].Name;
					}
				throw new MessageException("Cannot find method/property: "+uri+"."+propName+"("+argsStr+")");
			}
			try 
			{
				object ret = null;
				if (method != null)
					ret = method.Invoke(server, args);
				else if (prop != null)
					ret = prop.GetValue(server, args);
				return ret;

			}
			catch (Exception e) 
			{
				// An exception thrown by the member arrives wrapped in TargetInvocationException,
				// and its full text, stack trace included, becomes the MessageException message.
				throw new MessageException(e.ToString());
			}

		}

		/// <summary>
		/// Gathers the public instance and static methods with this name, inherited ones included,
		/// and lets the default binder pick the best fit for the argument values; no candidate or a
		/// failed or ambiguous bind gives null.
		/// </summary>
		private static MethodInfo FindMethodByArgs(Type type, string name, object[] args)
		{
			ArrayList candidates = new ArrayList();
			foreach (MethodInfo m in type.GetMethods())
				if (m.Name == name)
					candidates.Add(m);
			if (candidates.Count == 0)
				return null;
			try 
			{
				object state;
				return Type.DefaultBinder.BindToMethod(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static,
					(MethodBase[])candidates.ToArray(typeof(MethodBase)), ref args, null, null, null, out state) as MethodInfo;
			}
			catch (Exception) 
			{
				return null;
			}
		}

	}
}
