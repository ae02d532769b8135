/*
 * Captures an exception together with process, thread and environment details and renders them as
 * XML through ToString. The constructor takes a snapshot of the environment values once. Method,
 * class, file, position, stack trace and the exception tree are computed from the stored exception
 * on every read. The location properties prefer the exception's first StackFrame and fall back to
 * regular expressions over the stack trace text. Failures along the way yield an empty string or 0
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace RTLSStart.Classes
    {
    [Serializable]
    public class ExceptionInformationClass
        {
        /// <summary>
        /// Node of the message tree built by ExceptionTree; Children stays null on the innermost
        /// exception's node.
        /// </summary>
        public class ExceptionItem
            {
            public string Header { get; set; }
            public List<ExceptionItem> Children { get; set; }
            }


        private readonly Exception _exception;

        [XmlIgnore]
        public string AppDomainName { get; private set; }
        public string AssemblyName { get; set; }
        public int ThreadId { get; set; }
        public string ThreadUser { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string ExecutablePath { get; set; }

        /// <summary>
        /// OperatingSystem and Version stay out of the XML. The string properties below write their
        /// ToString text under the same element names, and their empty setters discard any assigned
        /// value.
        /// </summary>
        [XmlIgnore]
        public OperatingSystem OperatingSystem { get; set; }
        [XmlElement("OperatingSystem")]
        public string OperatingSystemAsString { get => OperatingSystem.ToString(); set { } }

        [XmlIgnore]
        public Version FrameworkVersion { get; private set; }
        [XmlElement("FrameworkVersion")]
        public string FrameworkVersionAsString { get => FrameworkVersion.ToString(); set { } }

        public long WorkingSet { get; set; }

        /// <summary>
        /// The frame path builds "Name(Type param, ...)": the Aggregate yields ", Int32 count,
        /// String name", and Substring(2) drops the leading separator, giving "Do(Int32 count,
        /// String name)". With no parameters the aggregate is empty and the result is "Do()".
        /// Without a frame, the regex takes the first ".name(args)" in the trace text and removes
        /// the dots, so "at NS.Class.Do(Int32 x)" gives "Do(Int32 x)".
        /// </summary>
        public string MethodName
            {
            get
                {
                string result;
                try
                    {
                    var frame = GetFirstStackFrame(_exception);
                    if (frame != null)
                        {
                        MethodBase method = frame.GetMethod();
                        var parameters = method.GetParameters()
                                               .Aggregate(string.Empty, (current, paramInfo) => current + ", " + paramInfo.ParameterType.Name + " " + paramInfo.Name);

                        result = method.Name + "(";
                        if (parameters.Length > 2)
                            result += parameters.Substring(2);
                        result += ")";
                        }
                    else
                        {
                        try
                            {
                            var expr = new Regex(@"\.[_a-zA-Z0-9\, ]+\({1}[_a-zA-Z0-9\, ]+\)");
                            result = expr.Match(_exception.StackTrace).Value.Replace(".", string.Empty).Trim();
                            }
                        catch
                            {
                            result = string.Empty;
                            }
                        }
                    }
                catch
                    {
                    result = string.Empty;
                    }

                return result;
                }
            // XmlSerializer writes only public properties that have both accessors, so this empty
            // setter keeps the computed value in the XML while ignoring assignment.
            set { }
            }

        /// <summary>
        /// The frame path returns the declaring type's full name, or null when the method has none.
        /// The fallback takes the first " at name(" in the text and cuts at the last dot, so " at
        /// NS.Class.Do(" becomes "NS.Class".
        /// </summary>
        public string ClassName
            {
            get
                {
                string result = null;
                try
                    {
                    var frame = GetFirstStackFrame(_exception);
                    if (frame != null)
                        {
                        MethodBase method = frame.GetMethod();
                        if (method.DeclaringType != null)
                            result = method.DeclaringType.ToString();
                        }
                    else
                        {
                        try
                            {
                            var expr = new Regex(@" at ([_a-zA-Z0-9\.]+\({1})");
                            result = expr.Match(_exception.StackTrace).Value.Replace(" at ", string.Empty);
                            result = result.Substring(0, result.LastIndexOf(".", StringComparison.Ordinal)).Trim();
                            }
                        catch
                            {
                            result = string.Empty;
                            }
                        }
                    }
                catch
                    {
                    result = string.Empty;
                    }

                return result;
                }
            set { }
            }

        public string FileName
            {
            get
                {
                string result;
                try
                    {
                    var frame = GetFirstStackFrame(_exception);
                    if (frame != null)
                        {
                        result = Path.GetFileName(frame.GetFileName());
                        }
                    else
                        {
                        try
                            {
                            var expr = new Regex(@"(\\{1}[_a-zA-Z0-9\.]+\:)");
                            result = expr.Match(_exception.StackTrace).Value.Trim().Replace("\\", string.Empty).Replace(":", string.Empty);
                            }
                        catch
                            {
                            result = string.Empty;
                            }
                        }
                    }
                catch
                    {
                    result = string.Empty;
                    }

                return result;
                }
            set { }
            }

        /// <summary>
        /// Formatted as line/column of the first frame here and as IL offset/native offset below; a
        /// part that cannot be read shows as 0.
        /// </summary>
        public string RowColumn { get => $"{GetFileLineNumber(_exception)}/{GetFileColumnNumber(_exception)}"; set { } }
        public string ILOffset { get => $"{GetILOffset(_exception)}/{GetNativeOffset(_exception)}"; set { } }

        public string StackTrace
            {
            get
                {
                var result = string.Empty;
                try
                    {
                    result = _exception.StackTrace;
                    }
                catch
                    {
                    }

                return result;
                }
            set { }
            }

        /// <summary>
        /// Follows InnerException links into a single-branch tree: A wrapping B wrapping C gives
        /// one root A, whose only child is B, whose only child is C. Only InnerException is
        /// followed, so an AggregateException contributes only its first inner exception.
        /// </summary>
        public IEnumerable<ExceptionItem> ExceptionTree
            {
            get
                {
                var root = new List<ExceptionItem>();

                var leaf = new ExceptionItem { Header = _exception.Message };
                root.Add(leaf);

                var innerEx = _exception;
                while (innerEx.InnerException != null)
                    {
                    innerEx = innerEx.InnerException;
                    var child = new ExceptionItem { Header = innerEx.Message };

                    (leaf.Children ??= new List<ExceptionItem>()).Add(child);
                    leaf = child;
                    }

                return root;
                }
            }


        private ExceptionInformationClass()
            {
            }

        public ExceptionInformationClass(Exception ex)
            {
            _exception = ex;
            Initialize();
            }


        private static int GetFileColumnNumber(Exception ex)
            {
            try
                {
                var frame = GetFirstStackFrame(ex);
                return frame?.GetFileColumnNumber() ?? 0;
                }
            catch
                {
                return 0;
                }
            }

        /// <summary>
        /// Uses the frame's line number when a frame exists and otherwise parses the line from the
        /// trace text. Convert.ToInt32 turns null into 0, while an empty string throws and is
        /// caught as 0.
        /// </summary>
        private static int GetFileLineNumber(Exception ex)
            {
            try
                {
                var frame = GetFirstStackFrame(ex);
                return frame?.GetFileLineNumber() ?? Convert.ToInt32(GetLineNumberFromStack(ex.StackTrace));
                }
            catch
                {
                return 0;
                }
            }

        private static int GetILOffset(Exception ex)
            {
            try
                {
                var frame = GetFirstStackFrame(ex);
                return frame?.GetILOffset() ?? 0;
                }
            catch
                {
                return 0;
                }
            }

        private static int GetNativeOffset(Exception ex)
            {
            try
                {
                var frame = GetFirstStackFrame(ex);
                return frame?.GetNativeOffset() ?? 0;
                }
            catch
                {
                return 0;
                }
            }


        /// <summary>
        /// Takes the first ":line" match in the trace text and strips that prefix. An exception
        /// such as Regex.Match rejecting null text yields an empty string.
        /// </summary>
        private static string GetLineNumberFromStack(string stackTrace)
            {
            try
                {
                var expr = new Regex(@"(\:{1}line [1-9]+)");
                return expr.Match(stackTrace).Value.Replace(":line", string.Empty).Trim();
                }
            catch
                {
                return string.Empty;
                }
            }

        /// <summary>
        /// Frame 0 of an exception's trace is the method that threw. GetFrame returns null when the
        /// exception has no frames, and a failure building the trace also returns null, which sends
        /// callers to their text fallbacks.
        /// </summary>
        private static StackFrame GetFirstStackFrame(Exception ex)
            {
            try
                {
                var stackTrace = new StackTrace(ex, true);
                return stackTrace.GetFrame(0);
                }
            catch
                {
                return null;
                }
            }


        /// <summary>
        /// Runs only from the public constructor, so thread id and user describe the thread that
        /// builds this object, which need not be the thread that threw.
        /// </summary>
        private void Initialize()
            {
            AppDomainName = AppDomain.CurrentDomain.FriendlyName;
            AssemblyName = AssemblyInformationClass.Name;

            ThreadId = Thread.CurrentThread.ManagedThreadId;

            ThreadUser = GetThreadUser();
            ProductName = AssemblyInformationClass.Product;
            ProductVersion = AssemblyInformationClass.Version;
            ExecutablePath = AssemblyInformationClass.Location;
            OperatingSystem = Environment.OSVersion;
            FrameworkVersion = Environment.Version;
            WorkingSet = Environment.WorkingSet;
            }

        private static string GetThreadUser()
            {
            return WindowsIdentity.GetCurrent().Name;
            }


        /// <summary>
        /// Serializes this instance with XmlSerializer. Mapping the empty prefix to the empty
        /// namespace suppresses the default xsi and xsd namespace declarations on the root element.
        /// </summary>
        public override string ToString()
            {
            string result;
            var serializer = new XmlSerializer(this.GetType());
            using (var sw = new StringWriter())
                {
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                serializer.Serialize(sw, this, ns);
                result = sw.ToString();
                }

            return result;
            }
        }
    }
