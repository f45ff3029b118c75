/*
 * Runs game scripts and condition strings as XPath expressions against an empty XML document,
 * where each function name in an expression is resolved by reflection to a public static method of
 * CustomFunctions. EvaluatorContext hands the XPath engine a CustomFunctionWrapper for every
 * function call, and the wrapper's Invoke matches the XPath arguments to that method's parameters.
 * Conditions count as true when empty and as false when evaluation throws; the exception is
 * logged. A lazily created shared instance exists, and a nullable bookmark keeps story-retype mode
 * on until the reading state passes it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Reflection;
using System.Collections.Generic;

public class ScriptEvaluator {
	static ScriptEvaluator instance;

	/// <summary>
	/// The document stays empty, because values come from the custom functions and the navigator is
	/// only something to evaluate against.
	/// </summary>
	XmlDocument xdoc;
	XPathNavigator xnav;
	EvaluatorContext xcont;
	/// <summary>
	/// Non-null only while story-retype mode is on.
	/// </summary>
	StoryReadingState.Bookmark? storyRetypeBookmark;

	public ScriptEvaluator() {
		xdoc = new XmlDocument();
		xnav = xdoc.CreateNavigator();
		xcont = new EvaluatorContext();
	}

	public ScriptEvaluator(string scripts) : this() {
		if (scripts != null) EvaluateScript(scripts);
	}
	
	public static ScriptEvaluator GetInstance() {
		if(instance != null)
			return instance;
		instance = new ScriptEvaluator();
		return instance;
	}
	
	public void SetStoryRetypeMode(StoryReadingState.Bookmark? bookmark) {
		storyRetypeBookmark = bookmark;
	}

	public bool IsStoryRetypeMode() {
		return storyRetypeBookmark.HasValue;
	}
	
	public void UpdateStoryRetypeMode(StoryReadingState s) {
		// Requires retype mode to be on, since .Value throws InvalidOperationException when the
		// bookmark is null.
		if(s.IsAfter(storyRetypeBookmark.Value)) {
			SetStoryRetypeMode(null);
		}
	}

	public bool EvaluateCondition(string expr) {
		try {
			// The bool cast throws InvalidCastException if the expression yields a number, string
			// or node-set; the catch below turns that into false.
			return string.IsNullOrEmpty(expr) || (bool)xnav.Evaluate(expr, xcont);
		} catch(Exception ex) {
			Log.LogException(ex);
			return false;
		}
	}
	
	public bool EvaluateConditionStr(string expr) {
		return EvaluateCondition(expr);
	}

	public bool EvaluateConditionsStr(string exprs) {
		// Every semicolon-separated part must hold, and All stops at the first false one. An empty
		// part, as in "a;;b", counts as true.
		return string.IsNullOrEmpty(exprs) || exprs.Split(';').All(EvaluateCondition);
	}

	public bool EvaluateDestinationCondition(string expr, out bool presentDestination) {
		try {
			SaveState save = LWApplication.GetInstance().CurrentSave;
			// The flag is reset first so that only IsSideQuestOpen calls made by this expression
			// decide it. A query on an open side quest that is no longer new sets it, and the
			// destination is then not presented.
			save.oldSideQuestQueried = false;

			bool ret = string.IsNullOrEmpty(expr) || (bool)xnav.Evaluate(expr, xcont);

			presentDestination = !save.oldSideQuestQueried;

			return ret;
		} catch(Exception ex) {
			Log.LogException(ex);
			presentDestination = false;
			return false;
		}
	}

	public void EvaluateScript(string script) {
		using(StringReader reader = new StringReader(script)) {
			string line;
			while((line = reader.ReadLine()) != null) {
				// ignore comments
				line = line.Trim();
				if(line == string.Empty || line.StartsWith("#"))
					continue;
					// one expression can be multiple evaluations
					string[] evaluations = line.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
					// Each part is evaluated on its own, and a failing part is logged without
					// stopping the rest. Results are discarded, so scripts act only through the
					// side effects of their functions.
					foreach(string expr in evaluations) {
						try {
							xnav.Evaluate(expr, xcont);
						} catch(Exception ex) {
							Log.LogException(ex);
						}
					}
				}
			}
		}
	}
	// custom functions
	class EvaluatorContext : XsltContext {
		public EvaluatorContext() {
		}
		
		public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] xargTypes) {
			// Any name and prefix get a wrapper; whether the method exists is checked only in
			// Invoke.
			return new CustomFunctionWrapper(name, xargTypes);
		}
		
		public override IXsltContextVariable ResolveVariable(String prefix, String name) {
			throw new Exception("Function not implemented!");
		}
		
		public override int CompareDocument(String baseUri, String nextbaseUri) {
			throw new Exception("Function not implemented!");
		}
		
		public override bool PreserveWhitespace(XPathNavigator node) {
			return true;
		}
		
		public override bool Whitespace {
			get { throw new Exception("Function not implemented!"); }
		}
	}
	
	class CustomFunctionWrapper : IXsltContextFunction {
		XPathResultType[] m_ArgTypes;
		string m_FunctionName;
		int m_MaxArgs;
		
		public CustomFunctionWrapper(string name, XPathResultType[] xargs) {
			m_FunctionName = name;
			m_ArgTypes = xargs;
			// Maxargs equals the argument count at this call site, so the engine accepts any count
			// and Invoke does the real checking.
			m_MaxArgs = m_ArgTypes.Length;
		}
		
		public int Minargs {
			get { throw new Exception("Function not implemented!"); }
		}
		
		public int Maxargs {
			get { return m_MaxArgs; }
		}
		
		public XPathResultType[] ArgTypes {
			get { return m_ArgTypes; }
		}
		
		public XPathResultType ReturnType {
			get { throw new Exception("Function not implemented!"); }
		}
		
		public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext) {
			MethodInfo method = typeof(CustomFunctions).GetMethod(m_FunctionName);
			if(method == null || !method.IsStatic)
				throw new Exception(string.Format("Can't resolve function {0}", m_FunctionName));
			ParameterInfo[] parameters = method.GetParameters();
			List<object> invokeParameters = new List<object>();
			int i;
			// Parameters are matched in order. A params parameter gathers all remaining arguments;
			// for example, f(string a, params object[] r) called with ("x", 1.0, true) gives a =
			// "x" and r = [1.0, true]. A plain parameter takes the next argument if its type is
			// assignable, and a missing argument uses the default of an optional parameter.
			for(i = 0; i < parameters.Length; ++i) {
				Type pType = parameters[i].ParameterType;
				if(System.Attribute.IsDefined(parameters[i], typeof(ParamArrayAttribute))) {
					Type aElemType = pType.GetElementType();
					int paramArrayLength = args.Length - i;
					Array pArray = Array.CreateInstance(aElemType, paramArrayLength);
					int pArrayStart = i;
					for(; i < args.Length; ++i) {
						if(aElemType.IsAssignableFrom(args[i].GetType())) {
							pArray.SetValue(args[i], i - pArrayStart);
						} else {
							throw new Exception(string.Format("Invalid type of parameter {0} of function {1}. Was {2}, expected {3}.", i, m_FunctionName, args[i].GetType(), aElemType));
						}
					}
					invokeParameters.Add(pArray);
				} else if(i < args.Length) {
					if(pType.IsAssignableFrom(args[i].GetType())) {
						invokeParameters.Add(args[i]);
					} else {
						throw new Exception(string.Format("Invalid type of parameter {0} of function {1}. Was {2}, expected {3}.", i, m_FunctionName, args[i].GetType(), pType));
					}
				} else if(parameters[i].IsOptional) {
					invokeParameters.Add(parameters[i].DefaultValue);
				} else {
					throw new Exception(string.Format("Missing parameter {0} of function {1}.", i, m_FunctionName));
				}
			}
			// Without a params array, i stops at parameters.Length, so a larger args count means
			// extra arguments were passed.
			if(i < args.Length) {
				throw new Exception(string.Format("Too many parameters for funtion {0}", m_FunctionName));
			}
			return method.Invoke(null, invokeParameters.ToArray());
		}
	}
