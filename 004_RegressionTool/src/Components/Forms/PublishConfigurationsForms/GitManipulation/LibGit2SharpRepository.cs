/*
 * Carries out the git steps of publishing on a working directory through LibGit2Sharp. Every
 * operation goes through Use, so each call sees the repository as it is on disk at that moment.
 * Only Description, MainBranch and LastIsValidStatus are kept in memory; Url, Head and the branch
 * list are read anew on every access. Remote operations turn GitRemoteOptions into LibGit2Sharp
 * options, wrapping the stored user name and password in a credentials callback and scaling
 * transfer progress to a 0 to 1 fraction for ProgressHandler, whose false result cancels the
 * transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>
    /// A local repository worked on through LibGit2Sharp, with "origin" as its remote. Each call
    /// opens the repository and closes it again.
    /// </summary>
    public class LibGit2SharpRepository : NotifyPropertyChangedHelper, IGitRepository
    {
        /// <summary>
        /// The only remote used; RemoteBranches, Checkout and Fetch all look branches and refspecs
        /// up by this name.
        /// </summary>
        private const string REMOTE = "origin";
        private string description;
        private string mainBranch;
        private bool lastIsValidStatus;

        /// <summary>
        /// Both setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string Description { get { return description; } set { description = value; NotifyPropertyChanged(nameof(Description)); } }
        public string MainBranch { get { return mainBranch; } set { mainBranch = value; NotifyPropertyChanged(nameof(MainBranch)); } }
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public string WorkingDirectory { get; private set; }

        public string Url
        {
            // The repository is opened only when the last check found it valid; a missing origin
            // remote gives an empty string rather than null.
            get { return LastIsValidStatus ? Use(repo => repo.Network.Remotes[REMOTE]?.Url) ?? string.Empty : string.Empty; }
        }

        public bool LastIsValidStatus
        {
            get { return lastIsValidStatus; }
            // Changed only through UpdateIsValidStatus.
            private set { lastIsValidStatus = value; NotifyPropertyChanged(nameof(LastIsValidStatus)); }
        }

        /// <summary>Name of the branch checked out.</summary>
        public string Head { get { return Use(repo => repo.Head.FriendlyName); } }

        /// <summary>The branches of the remote, as fetched last.</summary>
        public IEnumerable<string> RemoteBranches
        {
            get
            {
                // Keeps the remote-tracking branches of origin without the symbolic origin/HEAD
                // and strips the "origin/" prefix, 7 characters, so "origin/feature/x" becomes
                // "feature/x"; ToList runs the query before Use disposes the repository.
                return Use(repo => repo.Branches.Where(x => x.IsRemote && x.RemoteName == REMOTE && !x.FriendlyName.EndsWith("/HEAD"))
                    .Select(x => x.FriendlyName.Substring(REMOTE.Length + 1)).ToList());
            }
        }

        public LibGit2SharpRepository(string workingDirectory)
        {
            WorkingDirectory = workingDirectory;
            // Validity is checked once here and again only when UpdateIsValidStatus is called.
            UpdateIsValidStatus();
        }

        public static LibGit2SharpRepository Clone(string sourceUrl, string workDirPath, GitRepositoryCloneOptions options)
        {
            // With null options both callbacks are null, so the clone runs without credentials and
            // without progress reports.
            var cloneOptions = new CloneOptions
            {
                CredentialsProvider = Credentials(options?.Credentials),
                OnTransferProgress = TransferProgress(options?.ProgressHandler)
            };
            // Clones into workDirPath, and the returned instance then checks that path's validity
            // in its constructor.
            Repository.Clone(sourceUrl, workDirPath, cloneOptions);
            return new LibGit2SharpRepository(workDirPath);
        }

        public void UpdateIsValidStatus()
        {
            // IsValid only reports false for a path without a repository, so this check can run
            // before anything opens the directory.
            LastIsValidStatus = Repository.IsValid(WorkingDirectory);
        }

        public bool IsDirty()
        {
            return Use(repo => repo.RetrieveStatus(new StatusOptions()).IsDirty);
        }

        /// <summary>Puts the uncommitted changes, untracked files too, aside.</summary>
        public void Stash()
        {
            // The signature falls back as in Signature when git has no user configured; untracked
            // files are stashed too.
            Use(repo => repo.Stashes.Add(Signature(repo), "Stashed before publishing", StashModifiers.IncludeUntracked));
        }

        /// <summary>Brings back the changes put aside last.</summary>
        public void Unstash()
        {
            // Index 0 is the most recent stash; Pop applies it and drops it from the stash list.
            Use(repo => repo.Stashes.Pop(0, new StashApplyOptions()));
        }

        /// <summary>Checks out the branch, first making a local branch tracking the remote one if there is none.</summary>
        public void Checkout(string branch)
        {
            Use(repo =>
            {
                // An existing local branch of that name wins over the remote one.
                Branch local = repo.Branches[branch];
                if (local == null)
                {
                    // For branch "release" the remote branch looked up is "origin/release"; when
                    // neither exists an ArgumentException is thrown.
                    Branch remote = repo.Branches[REMOTE + "/" + branch] ?? throw new ArgumentException($"Branch '{branch}' does not exist.");
                    // The new local branch starts at the remote tip, and its tracked branch is set
                    // so later pulls and pushes know its upstream.
                    local = repo.Branches.Update(repo.CreateBranch(branch, remote.Tip), b => b.TrackedBranch = remote.CanonicalName);
                }
                // Returned only to satisfy Use's generic result.
                return LibGit2Sharp.Commands.Checkout(repo, local);
            });
        }

        /// <summary>Drops every uncommitted change and untracked file.</summary>
        public void Reset()
        {
            Use(repo =>
            {
                // A hard reset restores tracked files to HEAD but leaves untracked ones, which the
                // next line removes.
                repo.Reset(ResetMode.Hard);
                repo.RemoveUntrackedFiles();
                // A dummy result for Use.
                return true;
            });
        }

        public void Commit(IEnumerable<string> files, string message)
        {
            Use(repo =>
            {
                // Files are path specs, so the dialog's "*" stages every change in the working
                // directory.
                LibGit2Sharp.Commands.Stage(repo, files);
                // The same signature is used as author and committer.
                Signature signature = Signature(repo);
                return repo.Commit(message, signature, signature);
            });
        }

        /// <summary>Takes back the last local commit and its changes.</summary>
        public void Revert()
        {
            Use(repo =>
            {
                // A hard reset to the first parent drops the HEAD commit and all uncommitted
                // changes; on a commit with no parent First throws InvalidOperationException.
                repo.Reset(ResetMode.Hard, repo.Head.Tip.Parents.First());
                return true;
            });
        }

        public void Fetch(GitFetchOptions options)
        {
            Use(repo =>
            {
                // The remote's own configured refspecs decide what is fetched.
                Remote remote = repo.Network.Remotes[REMOTE];
                // Options must not be null here, since Prune is read from them.
                LibGit2Sharp.Commands.Fetch(repo, REMOTE, remote.FetchRefSpecs.Select(x => x.Specification), FetchOptions(options, options.Prune), null);
                return true;
            });
        }

        public void Pull(GitPullOptions options)
        {
            // Pulls never prune; the merge uses the same signature fallback as commits.
            Use(repo => LibGit2Sharp.Commands.Pull(repo, Signature(repo), new PullOptions { FetchOptions = FetchOptions(options, false) }));
        }

        public void Push(GitPushOptions options)
        {
            Use(repo =>
            {
                var pushOptions = new PushOptions
                {
                    CredentialsProvider = Credentials(options.Credentials),
                    OnPushTransferProgress = (current, total, bytes) => options.ProgressHandler?.Invoke(total == 0 ? 1 : (double)current / total) ?? true
                };
                // Pushes the checked-out branch to the branch it tracks.
                repo.Network.Push(repo.Head, pushOptions);
                return true;
            });
        }

        public LibGit2SharpRepository Copy()
        {
            // The copy rechecks validity in its constructor instead of taking the old flag.
            return new LibGit2SharpRepository(WorkingDirectory) { Description = Description, MainBranch = MainBranch };
        }

        private T Use<T>(Func<Repository, T> action)
        {
            // Whatever the action returns must be fully computed inside it, because the repository
            // is disposed right after.
            using (var repo = new Repository(WorkingDirectory))
                return action(repo);
        }

        private static Signature Signature(Repository repo)
        {
            // BuildSignature gives null when git has no user name and email configured; the
            // fallback uses the Windows user name and "user@machine".
            return repo.Config.BuildSignature(DateTimeOffset.Now) ?? new Signature(Environment.UserName, Environment.UserName + "@" + Environment.MachineName, DateTimeOffset.Now);
        }

        private static FetchOptions FetchOptions(GitRemoteOptions options, bool prune)
        {
            return new FetchOptions
            {
                Prune = prune,
                CredentialsProvider = Credentials(options.Credentials),
                OnTransferProgress = TransferProgress(options.ProgressHandler)
            };
        }

        private static CredentialsHandler Credentials(GitRepositoryCredentials credentials)
        {
            if (credentials == null)
                return null;
            // The callback ignores the URL, the user name and the credential types asked for, and
            // always answers with the stored pair.
            return (url, user, types) => new UsernamePasswordCredentials { Username = credentials.UserName, Password = credentials.Password };
        }

        private static TransferProgressHandler TransferProgress(ProgressHandler handler)
        {
            if (handler == null)
                return null;
            // For example 50 of 200 objects received gives 0.25, and 0 total objects gives 1; the
            // handler's result is passed back, so false cancels the transfer.
            return progress => handler(progress.TotalObjects == 0 ? 1 : (double)progress.ReceivedObjects / progress.TotalObjects);
        }
    }
}
