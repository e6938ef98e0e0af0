/*
 * Keeps the list of registered local repositories and persists it as JSON in a config file under
 * the tool data folder. The constructor loads the file if it exists, and every add or remove
 * rewrites the whole file and raises ConfigDidUpdate. UpdateRepositoriesStatus asks each
 * repository to recheck its validity and then raises RepositoriesStatusUpdated. Callers only see a
 * read-only view of the list, so changes have to go through the add and remove methods to get
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using RegressionTool.PRIVARARegressionTool.Utilities;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    public class RepositoryManager : NotifyPropertyChangedHelper
    {
        private const string CONFIG_FILE_NAME = @"Repositories.cfg";

        /// <summary>
        /// Built by appending a backslash and the file name to GlobalConfigs.ToolDataFolder, so
        /// that value must not already end with a separator.
        /// </summary>
        private string ConfigFilePath => GlobalConfigs.ToolDataFolder + $@"\{CONFIG_FILE_NAME}";

        /// <summary>
        /// Read-only wrapper over _LocalRepositories; it mirrors changes to that collection, so
        /// that field must not be replaced after the constructor.
        /// </summary>
        public ReadOnlyObservableCollection<IGitRepository> LocalRepositories { get; private set; }

        private ObservableCollection<IGitRepository> _LocalRepositories;

        #region Events

        private Action _RepositoriesStatusUpdated;

        public event Action RepositoriesStatusUpdated
        {
            add
            {
                _RepositoriesStatusUpdated += value;
            }
            remove
            {
                _RepositoriesStatusUpdated -= value;
            }
        }

        private Action _ConfigDidUpdate;

        public event Action ConfigDidUpdate
        {
            add
            {
                _ConfigDidUpdate += value;
            }
            remove
            {
                _ConfigDidUpdate -= value;
            }
        }


        #endregion Events

        #region Constructors

        public RepositoryManager()
        {
            // A missing file gives an empty list; malformed JSON makes JObject.Parse throw, and
            // the constructor fails.
            if (File.Exists(ConfigFilePath))
            {
                var configText = File.ReadAllText(ConfigFilePath);
                Deserialize(JObject.Parse(configText));
            }
            else
            {
                _LocalRepositories = new ObservableCollection<IGitRepository>();
            }

            // Created after both branches so it wraps whichever collection Deserialize or the else
            // branch assigned.
            LocalRepositories = new ReadOnlyObservableCollection<IGitRepository>(_LocalRepositories);
        }
        #endregion Constructors

        /// <summary>
        /// Reads the "localRepositories" array and skips entries whose path is missing or empty. A
        /// missing mainBranch becomes an empty string, so {"path":"C:\\r","description":"d"} yields
        /// a repository with MainBranch "". An absent array leaves an empty list.
        /// </summary>
        private void Deserialize(JObject configObj)
        {
            var localRepos = new List<IGitRepository>();

            if (configObj["localRepositories"] != null)
            {
                var localReposArr = (JArray)configObj["localRepositories"];

                foreach (var repoObj in localReposArr)
                {
                    var path = (string)repoObj["path"];
                    var description = (string)repoObj["description"];
                    var mainBranch = (string)repoObj["mainBranch"] ?? "";

                    if (!string.IsNullOrEmpty(path))
                    {
                        IGitRepository newRepo = new LibGit2SharpRepository(path)
                        {
                            Description = description,
                            MainBranch = mainBranch
                        };
                        localRepos.Add(newRepo);
                    }
                }
            }

            _LocalRepositories = new ObservableCollection<IGitRepository>(localRepos);
        }

        /// <summary>
        /// Writes path, description and mainBranch for each repository in list order, which is the
        /// shape Deserialize reads back.
        /// </summary>
        public JObject Serialize()
        {
            JObject result = new JObject();
            var repoArr = new JArray();
            foreach (var repo in LocalRepositories)
            {
                var itemObj = new JObject();
                itemObj["path"] = repo.WorkingDirectory;
                itemObj["description"] = repo.Description;
                itemObj["mainBranch"] = repo.MainBranch;
                repoArr.Add(itemObj);
            }
            result["localRepositories"] = repoArr;
            return result;
        }

        public void UpdateConfigFile()
        {
            var obj = Serialize();
            // Overwrites the whole file with the current list on every call.
            File.WriteAllText(ConfigFilePath, obj.ToString());

            _ConfigDidUpdate?.Invoke();
        }

        public void AddNewRepository(IGitRepository repo)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            _LocalRepositories.Add(repo);
            UpdateConfigFile();
        }

        public void RemoveRepository(IGitRepository repo)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));
            // Removing a repository that is not in the list changes nothing but still rewrites the
            // file and raises ConfigDidUpdate.
            _LocalRepositories.Remove(repo);
            UpdateConfigFile();
        }

        #region Internal methods

        internal void UpdateRepositoriesStatus()
        {
            foreach (var repo in LocalRepositories)
            {
                repo.UpdateIsValidStatus();
            }
            _RepositoriesStatusUpdated?.Invoke();
        }

        #endregion Internal methods

    }
}
