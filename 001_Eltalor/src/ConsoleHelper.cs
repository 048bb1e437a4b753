/*
 * Command-line front end: callers register keys, positional arguments, usages and notes, and Run
 * then builds the help text, parses the arguments into keyed and positional collections, checks
 * each key against its registration, enforces the minimum argument count and finally calls the
 * supplied delegate. All output, including help and errors, goes out as Notice items through the
 * Logger collection rather than straight to the console. Registration must come before Run, since
 * the help text and the default key checking are built from the registered lists at that point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Eltalor.Threading;
using System.Reflection;
using System.Linq;
using Eltalor.Collections;

namespace Eltalor
{
    public class ConsoleHelper : ILoggingClass
    {
        #region Constructor and Events

        /// <summary>
        /// When no handler is attached, Run attaches ConsoleHelper_KeyFound so keys are checked
        /// against the registered ones; attaching a handler beforehand replaces that checking.
        /// NonKeyFound has no default, so positional arguments are accepted unchecked unless a
        /// handler is added.
        /// </summary>
        public event KeyFoundEventHandler KeyFound;
        public event ConsoleKeyPressEventHandler WaitKeyPressed;
        public event KeyFoundEventHandler NonKeyFound;


        /// <summary>
        /// Parsed keys keep their leading '-' or '/', e.g. "-o" maps to "out.txt"; a key given
        /// without a colon maps to null.
        /// </summary>
        private Dictionary<string, string> keyItems = new Dictionary<string, string>();
        private List<string> nonKeyItems = new List<string>();

        private string[] args;
        private string title;
        private string help;

        private int windowWidth;
        /// <summary>
        /// Help layout widths: a 1-wide indent column and an 18-wide key column, with the
        /// description column taking the rest of the window.
        /// </summary>
        private static int keyWidth = 18;
        private static int leftWidth = 1;
        private bool extendedError = false;

        private string assemblyName;

        /// <summary>
        /// width is the total line width passed to TextLayout when the help is built.
        /// </summary>
        public ConsoleHelper(string title, string[] args, int width)
        {
            Logger = new LoggerCollection();
            this.args = args;
            this.title = title;
            windowWidth = width;
        }

        /// <summary>
        /// Version of the entry assembly, also shown in the help title and by WriteVersion.
        /// </summary>
        public static string GetVersionString()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString().Replace("\r\n", "");
        }


        /// <summary>
        /// Hook for subclasses to wrap the call to the run delegate; returns null when there is no
        /// delegate.
        /// </summary>
        protected virtual object OnRun(ConsoleRunDelegate run)
        {
            if (run != null)
                return run(this);
            else
                return null;
        }

        public object Run(ConsoleRunDelegate run)
        {
            Stopwatch sw = new Stopwatch();

            object result = null;

            // A "?" key is registered only if the caller has not added one, because registering
            // the same key twice throws.
            if (!consoleKeys.ContainsKey("?"))
            {
                AddKey("?", "This help message.");
            }

            // Building the help also sets assemblyName, which the error hints below use.
            ConstructHelp();

            isException = false;

            if (KeyFound == null)
                KeyFound += new KeyFoundEventHandler(ConsoleHelper_KeyFound);

            try
            {
                Parse(args);
            }
            catch (Exception e)
            {
                // A parse failure, such as a duplicate or unsupported key, prints its message and
                // a usage hint, and Run returns null without calling the delegate.
                WriteLine(e.Message);
                if (useEmptyHelp)
                    WriteLine("Type " + assemblyName + " for help on usage.");
                else
                    WriteLine("Type " + assemblyName + " -? for help on usage.");
                return result;
            }

            int max = consoleArguments.Count;
            int min = 0;

            if (max > 0)
            {
                if (consoleArgumentsType.Values[consoleArgumentsType.Count - 1] == ArgumentType.CompulsoryMany ||
                    consoleArgumentsType.Values[consoleArgumentsType.Count - 1] == ArgumentType.OptionalMany)
                {
                    max = 9999999;
                }
            }

            // min counts the Compulsory and CompulsoryMany arguments, e.g. two Compulsory and one
            // Optional give 2.
            for (int i = 0; i < consoleArguments.Count; i++)
            {
                if (consoleArgumentsType.Values[i] == ArgumentType.Compulsory ||
                    consoleArgumentsType.Values[i] == ArgumentType.CompulsoryMany)
                    min++;
            }

            // With UseEmptyHelp on, which is the default, a run with no arguments at all prints
            // the help.
            bool empty = keyItems.Count == 0 && nonKeyItems.Count == 0 && useEmptyHelp;

            // Help takes priority, so "-?" or "/?" prints it even when arguments are missing or
            // extra.
            if (Contains("?") || empty)
            {
                WriteLine(help);
            }
            else if (Arguments.Count < min)
            {
                WriteLine("Missing arguments.\r\nType " + assemblyName + " -? for help.");
            }
            else if (Arguments.Count > max)
            {
                WriteLine("Too many arguments.\r\nType " + assemblyName + " -? for help.");
            }
            else if (run != null)
            {
                // An exception from the delegate is logged as an error notice titled
                // "ConsoleHelper" and sets IsException, and the result stays null. The run time is
                // printed only after a successful run with ShowRuntime set.
                try
                {
                    sw.Start();

                    if (ShowVerOnRun) WriteVersion();

                    result = OnRun(run);

                    sw.Stop();

                    if (showRunTime == true)
                        WriteLine("\r\nRun Time: " + sw.Elapsed.ToString());
                }
                catch (Exception e)
                {
                    Write("ConsoleHelper", e);
                    isException = true;
                }
            }
            else
            {
                // With no delegate, Run logs an error notice and returns null.
                Write("ConsoleHelper", new Exception("No run method specified!"));
            }

            return result;
        }


        /// <summary>
        /// Plain text goes out as a Notice in group None with no exception attached.
        /// </summary>
        public void Write(string value)
        {
            Write(new Notice(value, NoticeGroup.None, null, false));
        }

        /// <summary>
        /// Lines always end with "\r\n", whatever the platform.
        /// </summary>
        public void WriteLine(string value)
        {
            Write(value + "\r\n");
        }

        public void WriteLine()
        {
            Write("\r\n");
        }

        public void Write(Notice item)
        {
            Logger.Write(item, "", LoggerOptions.None);
        }

        public void WriteVersion()
        {
            WriteLine(title + " v" + GetVersionString());
        }

        /// <summary>
        /// Positional arguments are numbered from 0. Keys are listed with their prefix, followed by
        /// ": value" only when they carried a parameter. The text is logged in the Config group.
        /// </summary>
        public void WriteArguments()
        {
            string item = "";
            item += "Input arguments:\r\n";

            for (int i = 0; i < nonKeyItems.Count; i++)
            {
                item += i + ": " + nonKeyItems[i] + "\r\n";
            }

            item += "Input keys and values:\r\n";

            foreach (string s in keyItems.Keys)
            {
                item += s;
                if (keyItems[s] != null) item += ": " + keyItems[s];
                item += "\r\n";
            }
            Write(new Notice(item, NoticeGroup.Config, null, false));
        }

        public void Write(Notice[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                Write(items[i]);
            }
        }

        public void Write(System.Exception e)
        {
            Write(new Notice("", NoticeGroup.Error, e, false));
        }

        public void Write(string title, System.Exception e)
        {
            Write(new Notice(title, NoticeGroup.Error, e, false));
        }

        /// <summary>
        /// Returns the live dictionary, which each Parse clears and refills; Arguments behaves the
        /// same way.
        /// </summary>
        public Dictionary<String, String> Keys
        {
            get
            {
                return keyItems;
            }
        }

        public List<String> Arguments
        {
            get
            {
                return nonKeyItems;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return (keyItems.Count == 0 && nonKeyItems.Count == 0);
            }
        }

        #endregion

        #region Add Argument / Keys

        /// <summary>
        /// Each registered key appears in both consoleKeys and consoleKeysType, and each argument
        /// in both consoleArguments and consoleArgumentsType. Because each pair is sorted by the
        /// same names, Values[i] of one matches Keys[i] of the other, which the help builder and
        /// the validator rely on. Names are stored without a prefix, and help lists them in sorted
        /// order rather than registration order.
        /// </summary>
        SortedList<string, string> consoleKeys = new SortedList<string, string>();
        SortedList<string, string> consoleKeysMany = new SortedList<string, string>();
        SortedList<string, ArgumentType> consoleKeysType = new SortedList<string, ArgumentType>();
        SortedList<string, string[]> consoleKeyOptions = new SortedList<string, string[]>();
        SortedList<string, string> consoleKeyOptionsName = new SortedList<string, string>();
        SortedList<string, string[]> consoleKeyOptionsHelp = new SortedList<string, string[]>();
        SortedList<string, string> consoleArguments = new SortedList<string, string>();
        SortedList<string, ArgumentType> consoleArgumentsType = new SortedList<string, ArgumentType>();
        List<string> usages = new List<string>();
        string notes = "";
        string description = "";
        /// <summary>
        /// Prefixes keys in the help, and during parsing marks the argument after "key:" as another
        /// key rather than a value.
        /// </summary>
        char tag = '-';
        private bool useEmptyHelp = true;

        public void AddKey(string key, string help)
        {
            AddKey(key, help, ArgumentType.None);
        }

        /// <summary>
        /// Registering the same key twice throws ArgumentException from SortedList.Add.
        /// </summary>
        public void AddKey(string key, string help, ArgumentType type)
        {
            consoleKeys.Add(key, help);
            consoleKeysType.Add(key, type);
        }

        /// <summary>
        /// options and optionHelp are read with the same index, so optionHelp needs at least as
        /// many entries as options. name is the placeholder shown in help, and a value given for
        /// this key must equal one of the options.
        /// </summary>
        public void AddOptionKey(string key, string help, ArgumentType type, string name, string[] options, string[] optionHelp)
        {
            consoleKeys.Add(key, help);
            consoleKeysType.Add(key, type);
            consoleKeyOptions.Add(key, options);
            consoleKeyOptionsName.Add(key, name);
            consoleKeyOptionsHelp.Add(key, optionHelp);
        }

        public void AddCustomKey(string key, string help, string custom, bool compulsory)
        {
            consoleKeys.Add(key, help);
            consoleKeysType.Add(key, compulsory ? ArgumentType.CompulsoryMany : ArgumentType.OptionalMany);
            consoleKeysMany.Add(key, custom);
        }

        public void AddArgument(string arg, string help, ArgumentType type)
        {
            consoleArguments.Add(arg, help);
            consoleArgumentsType.Add(arg, type);
        }

        public void AddUsage(string usage)
        {
            usages.Add(usage);
        }

        /// <summary>
        /// Successive notes are concatenated with no separator, and AddDescription does the same.
        /// </summary>
        public void AddNote(string note)
        {
            notes += note;
        }

        public void AddDescription(string desc)
        {
            description += desc;
        }

        #endregion

        #region Construct Help

        /// <summary>
        /// Builds the help in this order: title and version, description, usages prefixed with the
        /// entry assembly name, an argument table, an options table, then notes. Square brackets
        /// mark compulsory items and angle brackets optional ones.
        /// </summary>
        private string ConstructHelp()
        {
            TextLayout tl = new TextLayout(windowWidth);

            assemblyName = Assembly.GetEntryAssembly().GetName().Name;

            tl.Add(new string[] { title + " v" + GetVersionString() });
            tl.Add();

            if (description != "")
            {
                tl.Add(new string[] { description });
            }

            tl.Add();

            if (usages.Count > 0)
            {
                tl.Add(new string[] { "Usages:" });

                for (int i = 0; i < usages.Count; i++)
                {
                    tl.Add(new string[] { "  " + assemblyName + " " + usages[i] });
                }
                tl.Add();
            }


            tl.ClearColumns();
            // With width 80 the columns come out 1, 18 and 57, since TextLayout takes 2 off the
            // width and clamps the last column to what remains after two gutters.
            tl.AddColumns(leftWidth, keyWidth, windowWidth);

            for (int i = 0; i < consoleArguments.Count; i++)
            {
                switch (consoleArgumentsType.Values[i])
                {
                    case ArgumentType.Compulsory:
                        tl.Add(new string[] { "", "[" + consoleArguments.Keys[i] + "]", consoleArguments.Values[i] });
                        break;
                    case ArgumentType.Optional:
                        tl.Add(new string[] { "", "<" + consoleArguments.Keys[i] + ">", consoleArguments.Values[i] });
                        break;
                    case ArgumentType.None:
                        tl.Add(new string[] { "", consoleArguments.Keys[i], consoleArguments.Values[i] });
                        break;
                }
            }

            tl.Add();

            // Columns are reset so the heading spans the full width before the three-column table
            // returns.
            tl.ClearColumns();
            tl.Add(new string[] { "Options:" });
            tl.AddColumns(leftWidth, keyWidth, windowWidth);

            for (int i = 0; i < consoleKeys.Count; i++)
            {
                var k = consoleKeys.Keys[i];
                // A key without an option list shows a value placeholder chosen by its type, e.g.
                // "-o:[value]" for a compulsory value, while a None key shows just "-o".
                if (!consoleKeyOptions.ContainsKey(k))
                {
                    switch (consoleKeysType.Values[i])
                    {
                        case ArgumentType.Compulsory:
                            tl.Add(new string[] { "", tag + k + ":[value]", consoleKeys.Values[i] });
                            break;
                        case ArgumentType.Optional:
                            tl.Add(new string[] { "", tag + k + ":<value>", consoleKeys.Values[i] });
                            break;
                        case ArgumentType.OptionalMany:
                            tl.Add(new string[] { "", tag + k + ":<" + consoleKeysMany[k] + ">", consoleKeys.Values[i] });
                            break;
                        case ArgumentType.CompulsoryMany:
                            tl.Add(new string[] { "", tag + k + ":[" + consoleKeysMany[k] + "]", consoleKeys.Values[i] });
                            break;
                        case ArgumentType.None:
                            tl.Add(new string[] { "", tag + k + "", consoleKeys.Values[i] });
                            break;
                    }
                }
                else
                {
                    switch (consoleKeysType.Values[i])
                    {
                        case ArgumentType.Compulsory:
                            tl.Add(new string[] { "", tag + consoleKeys.Keys[i] + ":[" + consoleKeyOptionsName[k] + "]", consoleKeys.Values[i] });
                            break;
                        case ArgumentType.None:
                        case ArgumentType.Optional:
                            tl.Add(new string[] { "", tag + consoleKeys.Keys[i] + ":<" + consoleKeyOptionsName[k] + ">", consoleKeys.Values[i] });
                            break;
                    }

                    // An option list is printed under its key in a narrower layout: a 3-wide
                    // indent, the key column, then two pairs of an 8-wide option and a 25-wide
                    // help column. The options are split into two halves shown side by side. With
                    // 5 options, half is 3 and the rows pair options 0 and 3, then 1 and 4, then 2
                    // alone. The option name appears only on the first row.
                    tl.ClearColumns();
                    tl.AddColumns(leftWidth + 2, keyWidth, 8, 25, 8, 25);

                    var half = (consoleKeyOptions[k].Length + 1) / 2;
                    var blank = consoleKeyOptionsName[k];

                    for (int j = 0; j < half; j++)
                    {
                        if (j != 0)
                            blank = "";
                        if (half + j < consoleKeyOptions[k].Length)
                            tl.Add(new string[] { "", blank, consoleKeyOptions[k][j], consoleKeyOptionsHelp[k][j], consoleKeyOptions[k][half + j], consoleKeyOptionsHelp[k][half + j] });
                        else
                            tl.Add(new string[] { "", blank, consoleKeyOptions[k][j], consoleKeyOptionsHelp[k][j], "", "" });
                    }

                    // Restores the three-column layout for the remaining keys.
                    tl.ClearColumns();
                    tl.AddColumns(leftWidth, keyWidth, windowWidth);
                }
            }

            // Notes are laid out across the full width.
            tl.ClearColumns();

            if (notes != null && notes != "")
            {
                tl.Add();
                tl.Add(new string[] { "Notes:" });
                tl.Add(new string[] { notes });
            }
            // Kept for Run, which prints it for "?" or an empty command line.
            help = tl.Result;

            return help;
        }


        /// <summary>
        /// Default KeyFound handler. key arrives without its prefix, and par is null when no colon
        /// was given. An unregistered key returns false, which makes Parse throw. Without an option
        /// list, None keys refuse a value, the Compulsory types need one and the Optional types
        /// accept either. With an option list, the value must equal one of the options exactly, and
        /// None and Optional also allow no value. index is left unchanged.
        /// </summary>
        bool ConsoleHelper_KeyFound(string key, string par, ref int index)
        {
            for (int i = 0; i < consoleKeys.Count; i++)
            {
                if (key == consoleKeys.Keys[i])
                {
                    int k;
                    if (!consoleKeyOptions.ContainsKey(key))
                    {
                        switch (consoleKeysType.Values[i])
                        {
                            case ArgumentType.None:
                                return (par == null) ? true : false;

                            case ArgumentType.Compulsory:
                            case ArgumentType.CompulsoryMany:
                                return par != null;

                            case ArgumentType.Optional:
                            case ArgumentType.OptionalMany:
                                return true;
                        }
                    }
                    else
                    {
                        switch (consoleKeysType.Values[i])
                        {
                            case ArgumentType.Compulsory:
                                if (par == null)
                                {
                                    return false;
                                }
                                for (k = 0; k < consoleKeyOptions[key].Length; k++)
                                {
                                    if (par == consoleKeyOptions[key][k])
                                        return true;
                                }
                                break;
                            case ArgumentType.None:
                            case ArgumentType.Optional:
                                if (par == null)
                                {
                                    return true;
                                }
                                for (k = 0; k < consoleKeyOptions[key].Length; k++)
                                {
                                    if (par == consoleKeyOptions[key][k])
                                        return true;
                                }
                                break;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Parse

        /// <summary>
        /// Re-parses the stored arguments; Configure replaces them first.
        /// </summary>
        public void Parse()
        {
            Parse(args);
        }

        public void Configure(string[] args)
        {
            this.args = args;
            Parse(this.args);
        }

        /// <summary>
        /// Works on a copy of the array, because keys are cut down to their name in place, and
        /// clears earlier results first. "-k:v" stores v under "-k". "-k:" followed by a word takes
        /// that word as the value and skips it. "-k" alone stores null. For example, "-o:"
        /// "out.txt" "in.txt" gives "-o" = "out.txt" and one positional "in.txt".
        /// </summary>
        protected void Parse(String[] targs)
        {
            string[] args = (string[])targs.Clone();
            string param = null;
            bool skipped = false;

            keyItems.Clear();
            nonKeyItems.Clear();

            for (int i = 0; i < args.Length; i++)
            {
                // This increment, on top of the loop's own, moves past the argument consumed as a
                // value.
                if (skipped) //Skipped one arg already
                {
                    i++;
                    skipped = false;
                    if (i == args.Length) //Can't leave it skipped when no more args.
                        return;
                }

                param = null;

                if (IsKey(args[i]))
                {
                    if (args[i].Contains(':'))
                    {
                        param = args[i].Substring(args[i].IndexOf(':') + 1);
                        args[i] = args[i].Substring(0, args[i].IndexOf(':'));
                        if (param == "" && i < args.Length - 1)
                        {
                            // Only tag ('-') marks the next argument as a key here, so a following
                            // "/x" is taken as the value.
                            if (args[i + 1].Length == 0 || args[i + 1][0] != tag)//Is not a key
                            {
                                param = args[i + 1];
                                skipped = true; //Skip the value taken.
                            }
                        }
                    }

                    // Keys are compared with their prefix, so "-v" and "/v" count as different
                    // keys, while a repeat of the same form throws.
                    if (!keyItems.ContainsKey(args[i]))
                    {
                        keyItems.Add(args[i], param);
                    }
                    else
                    {
                        throw new Exception("Duplicate key entry: " + args[i]);
                    }

                    // The handler receives the name without its first character and can move i
                    // through the ref argument to consume further arguments; a false return aborts
                    // the parse.
                    if(KeyFound!=null && !KeyFound(args[i].Substring(1, args[i].Length - 1), param, ref i))
                        throw new Exception("Key or key parameter not supported: " + args[i] + (param != null ? ":" + param : ""));
                }
                else
                {
                    // The argument is recorded before NonKeyFound is asked, so it stays in
                    // Arguments even when the handler rejects it and Parse throws.
                    nonKeyItems.Add(args[i]);
                    if (NonKeyFound != null && !NonKeyFound(args[i], null, ref i))
                        throw new Exception("Invalid argument: " + args[i]);
                }
            }
        }

        /// <summary>
        /// key is the bare name, and either prefix matches, e.g. Contains("v") is true for "-v" or
        /// "/v".
        /// </summary>
        public bool Contains(string key)
        {
            return (keyItems.ContainsKey(key) ||
                keyItems.ContainsKey("-" + key) ||
                keyItems.ContainsKey("/" + key));
        }

        /// <summary>
        /// param is null for a key given without a colon, and an empty string for "-k:" with no
        /// usable value after it.
        /// </summary>
        public bool Contains(string key, out string param)
        {
            param = null;

            if (Contains(key))
            {

                if (keyItems.ContainsKey("-" + key))
                {
                    param = keyItems["-" + key];
                }
                else if (keyItems.ContainsKey("/" + key))
                {
                    param = keyItems["/" + key];
                }
                else
                {
                    return false;
                }

                return true;

            }

            return false;
        }

        private bool IsKey(string arg)
        {
            return (arg.Length > 0 && (arg[0] == '-' || arg[0] == '/'));
        }

        #endregion

        #region New Properties

        

        public bool ExtendedError
        {
            get { return extendedError; }
            set { extendedError = value; }
        }

        #endregion

        #region Old Properties

        public string[] Args
        { 
            get {  return args; }
        }

        /// <summary>
        /// When set, Run prints the delegate's elapsed time after a successful run.
        /// </summary>
        bool showRunTime = false;
        public bool ShowRuntime
        {
            get { return showRunTime; }
            set { showRunTime = value; }
        }

        /// <summary>
        /// Also chooses the parse-error hint: when on, the hint tells the user to run the program
        /// with no arguments for help.
        /// </summary>
        public bool UseEmptyHelp
        {
            get { return useEmptyHelp; }
            set { useEmptyHelp = value; }
        }

        /// <summary>
        /// Reset at the start of each Run and set when the delegate throws.
        /// </summary>
        private bool isException = false;
        public bool IsException
        {
            get { return isException; }
        }

        public string Name
        {
            get { return title; }
        }

        #endregion

        #region Interface Properties

        /// <summary>
        /// Every Write ends in Logger.Write, and RegisterLogger and UnregisterAllLoggers pass
        /// straight through to this collection.
        /// </summary>
        public LoggerCollection Logger { get; private set; }
        public IFollower Follower { get; set; }

        public void RegisterLogger(ILogger logger)
        {
            Logger.RegisterLogger(logger);
        }

        public void UnregisterAllLoggers()
        {
            Logger.UnregisterAllLoggers();
        }

        /// <summary>
        /// When set, Run writes the title and version line just before calling the delegate.
        /// </summary>
        public bool ShowVerOnRun { get; set; }

        #endregion

    }
}
