/*
 * Holds a list of sync profiles, fills it from newline-separated command strings or from an XML
 * file, saves it back to XML, and runs the profiles one after another. Each command line is split
 * on commas and parsed by LoadProfile into a Profile with endpoints, a rule, an optional name and
 * flags. Profiles run either on the calling thread or on one background thread. For a background
 * run, the profiles are copied into a separate execution list; CancelBatch and IsRunning work on
 * that list and on that thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;
using System.IO;

namespace belravo.Mobile.RAPISync.Core
{
    /// <summary>
    /// The batch profile holds a list of sync profiles and 
    /// executes them one after the other.
    /// </summary>
    public class BatchProfile
    {
        /// <summary>
        /// All loaded profiles; this is what SaveToFile writes and what GetProfileByName searches.
        /// </summary>
        ProfileList m_Profiles=new ProfileList();
        /// <summary>
        /// The set given to the latest asynchronous run; CancelBatch cancels through this list, not
        /// through m_Profiles.
        /// </summary>
        ProfileList m_ProfilesToExecute= new ProfileList();
        /// <summary>
        /// Null until the first asynchronous run, which IsRunning treats as not running.
        /// </summary>
        Thread m_AsyncExecutionThread;

        public BatchProfile()
        { }

        /// <summary>
        /// Each non-blank line must hold at least three comma-separated fields, or LoadProfile
        /// throws ArgumentException and construction fails.
        /// </summary>
        public BatchProfile(string i_Profile)
        {
            char[] delimiter = new char[2] { '\n', '\r' };

            string[] profileList = i_Profile.Split(delimiter);
            string currentItem;

            foreach(string profile in profileList)
            {
                currentItem = profile.Trim();

                // Splitting on both '\n' and '\r' leaves an empty entry between the two characters
                // of every "\r\n" pair; the length test drops those entries and any line of six
                // characters or fewer, and lines starting "rem " in any case are comments.
                if(   currentItem.Length <= 6 
                   || currentItem.StartsWith("rem ", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue; // skip it
                }

                Profile newProfile = LoadProfile(currentItem);

                m_Profiles.Add(newProfile);
            }
        }

        #region Static methods

        /// <summary>
        /// For example, "cefile:/Folder,/Local,-b,MyProfile,-t" becomes five arguments for the
        /// array overload.
        /// </summary>
        public static Profile LoadProfile(string i_CmdLine)
        {
            char[] delimiter = new char[1] {','};

            string[] args = i_CmdLine.Split(delimiter);

            return LoadProfile(args);
        }

        /// <summary>
        /// Loads the Profile Data from command line arguments
        /// </summary>
        /// <param name="i_Args">Command line arguments</param>
        public static Profile LoadProfile(string[] i_Args)
        {
            // this command line should be passed in as follows:
            // "sourceURi destinationUri -o/b [ProfileName [-h] [-t]]"
            // "cefile:/Folder /LocalFolder -b MyProfile -t" => SyncBoth ways, Test Run
            // "cefile:/Folder /LocalFolder -o MyProfile" => Source override a Copy once only


            // check the number of arguments
            if (i_Args.Length < 3)
                throw new ArgumentException("Not enough Arguments specified!");

            // single profile object
            // create the new profile!
            Profile profile = new Profile();
            
            // source and destination
            profile.Source = new SyncEndPoint(i_Args[0]);
            profile.Destination = new SyncEndPoint(i_Args[1]);

            // rule
            if (i_Args[2].Trim() == "-o")
            {
                // Only an exact "-o" after trimming selects one-way override; any other third
                // argument, such as "-b", falls through to SyncBothWays.
                profile.Rule = new SyncRule(SyncRule.RuleType.SourceOverridesDestination);
            }
            else
            {
                profile.Rule = new SyncRule(SyncRule.RuleType.SyncBothWays);
            }

            // profile name
            if (i_Args.Length > 3)
            {
                profile.Name = i_Args[3].Trim();
            }

            // check if this is a copy once only job
            if (i_Args.Length > 4 && i_Args[4].Trim() == "-h")
            {
                // "-h" is recognised only as the fifth argument.
                profile.CopyOnce = true;
            }

            // check if this is a test run
            if (i_Args.Length > 4 && i_Args[i_Args.Length - 1].Trim() == "-t")
            {
                // The test-run flag reads the last argument and needs at least five, so
                // "src,dst,-b,MyProfile,-t" is a test run but "src,dst,-b,-t" is not.
                profile.Rule.IsTestRun = true;
            }
            return profile;
        }


        /// <summary>
        /// Loads the Profile Data from an XML File
        /// </summary>
        /// <param name="i_path">File path</param>
        public static BatchProfile LoadFromFile(string i_path)
        {
            // The FileNotFoundException is thrown before the try block, so it reaches the caller
            // unwrapped.
            if (!File.Exists(i_path))
                throw new FileNotFoundException("FIle " + i_path + " does not exist!");

            BatchProfile profiles = new BatchProfile();
            XmlTextReader xmlReader = null;

            try
            {
                xmlReader = new XmlTextReader(i_path);
                // A null resolver stops the reader from fetching external DTDs or entities the
                // file refers to.
                xmlReader.XmlResolver = null;

                // Adding the name to the reader's own NameTable returns the atomized string
                // instance that the reader also uses for LocalName.
                object nodename = xmlReader.NameTable.Add("syncPoint");

                while (xmlReader.Read())
                {
                    // Because both strings come from the same NameTable, a reference comparison is
                    // enough to match "syncPoint" elements at any depth; the root element name is
                    // not checked.
                    if ((xmlReader.NodeType == XmlNodeType.Element) && (object.ReferenceEquals(xmlReader.LocalName, nodename)))
                    {
                        string _sPath = string.Empty,_dPath = string.Empty,_name=string.Empty;
                        string _guid = string.Empty;
                        // Missing attributes keep these defaults; rule 0 is the first RuleType
                        // member, SourceOverridesDestination.
                        int _rule = 0;
                        bool _copyOnce = false; 

                        while (xmlReader.MoveToNextAttribute())
                        {
                            switch (xmlReader.LocalName)
                            {
                                case "sourcePath":
                                    _sPath = xmlReader.Value;
                                    break;
                                case "destinationPath":
                                    _dPath = xmlReader.Value;
                                    break;
                                case "rule":
                                    // The attribute value is parsed as an xs:int, so a non-numeric
                                    // value throws and aborts the whole load.
                                    _rule = xmlReader.ReadContentAsInt();
                                    break;
                                case "name":
                                    _name = xmlReader.Value;
                                    break;
                                case "copyOnce":
                                    // xs:boolean parsing accepts "1"/"0" as well as
                                    // "true"/"false", which matches the "1"/"0" that SaveToFile
                                    // writes.
                                    _copyOnce = xmlReader.ReadContentAsBoolean();
                                    break;
                                case "id":
                                    _guid = xmlReader.Value;
                                    break;
                            }
                        }
                        // create a new profile
                        Profile profile = new Profile();
                        profile.Source = new SyncEndPoint(_sPath);
                        profile.Destination = new SyncEndPoint(_dPath);
                        profile.Rule = new SyncRule((SyncRule.RuleType)_rule);
                        profile.Name = _name;
                        profile.CopyOnce = _copyOnce;

                        // if there is a guid
                        if (_guid.Length > 0)
                        {
                            // A malformed id throws FormatException, which the catch below wraps
                            // like any other load error.
                            profile.ProfileID = new Guid(_guid);
                        }

                        profiles.m_Profiles.Add(profile);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure while reading is rethrown as ApplicationException, with the
                // original exception's text appended to the message.
                throw new ApplicationException("Unable to load the default profile!\nReason: " + ex);
            }
            finally
            {
                xmlReader.Close();
            }
            return profiles;
        }

        #endregion

        /// <summary>
        /// Saves the Profile Data to an XML File
        /// </summary>
        /// <param name="i_path">File path</param>
        public void SaveToFile(string i_path)
        {
            // create the folder if not exists
            if (!Directory.Exists(Path.GetDirectoryName(i_path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(i_path));
            }

            XmlTextWriter xmlWriter = new XmlTextWriter(i_path, Encoding.UTF8);
            xmlWriter.WriteStartDocument();
            // LoadFromFile ignores this root name and only looks for the syncPoint elements.
            xmlWriter.WriteStartElement("tracks");

            foreach (Profile profile in m_Profiles)
            {
                xmlWriter.WriteStartElement("syncPoint");
                xmlWriter.WriteAttributeString("sourcePath", profile.Source.SerializedData);
                xmlWriter.WriteAttributeString("destinationPath", profile.Destination.SerializedData);
                xmlWriter.WriteAttributeString("rule", ((int)(profile.Rule.Rule)).ToString());
                xmlWriter.WriteAttributeString("name", profile.Name);
                xmlWriter.WriteAttributeString("copyOnce", profile.CopyOnce ? "1":"0");
                // Reading ProfileID creates a GUID for a profile that has none, so every saved
                // entry gets a non-empty id and keeps it on the next load.
                xmlWriter.WriteAttributeString("id", profile.ProfileID.ToString());
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
            xmlWriter.Close();
        }
        
        public void ExecuteAllProfiles()
        {
            // Runs in list order on the calling thread; unlike the asynchronous path, it does not
            // call Refresh on the profiles first.
            m_Profiles.ForEach(delegate(Profile i_Profile){i_Profile.Run();});
        }

        // Async delegate type
        delegate void ExecuteProfileDelegate(Profile i_Profile);
        
        public void ExecuteAllProfilesAsync()
        {
            ExecuteAllProfilesAsync(this.m_Profiles);
        }
         
 	    public void CancelBatch()
	    {
            // Locks on this instance, so calls to CancelBatch from several threads do not overlap.
            lock (this)
            { 
	            // Cancel only sets a flag: profiles that have not started yet stop at their early
	            // cancel check in Run, and profiles that have already finished are unaffected.
	            m_ProfilesToExecute.ForEach
                    (
                        delegate(Profile p) { p.Cancel(); }
                    );
            }
	    }

	    public bool IsRunning
	    {
            // True only while the background thread started by the latest asynchronous run is
            // still alive.
            get
	        { return ((m_AsyncExecutionThread == null) ? false : m_AsyncExecutionThread.IsAlive); }
	    }

        public void ExecuteAllProfilesAsync(ProfileList i_Profiles)
        {
            m_ProfilesToExecute.Clear();
            // The profile references are copied, so later changes to the caller's list do not
            // change the set being run.
            m_ProfilesToExecute.AddRange(i_Profiles);
            
            // reset the profiless
            m_ProfilesToExecute.ForEach(delegate(Profile p) { p.Refresh(); });

            // Refresh runs first, on this thread, to clear each profile's state and any earlier
            // cancel flag before the worker thread starts.
            ThreadStart ts = new ThreadStart(ExecuteCurrentProfilesAsync);
            m_AsyncExecutionThread = new Thread(ts);
            m_AsyncExecutionThread.Start();
        }
        
        private void ExecuteCurrentProfilesAsync()
        {
            // Runs on the worker thread; profiles run strictly one after another, and a profile's
            // failure does not stop the rest, because Run catches its own exceptions.
            m_ProfilesToExecute.ForEach
                (
                    delegate(Profile i_Profile) {     i_Profile.Run(); }
                );
        }

        public ProfileList Profiles
        {
            get{return m_Profiles;}
        }

        public Profile GetProfileByName(string i_Name)
        {
            foreach(Profile profile in m_Profiles)
            {
                // Matching ignores case, so "myprofile" finds "MyProfile"; the first match in list
                // order wins.
                if(string.Compare(profile.Name, i_Name, true) == 0)
                {
                    return profile;
                }
            }

            // Null, rather than an exception, signals that no profile has the name.
            return null;
        }
        
    }
}
