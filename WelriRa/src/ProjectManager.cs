/*
 * Keeps the lists of projects and templates, each a subdirectory holding a project.cdp file, and
 * handles name validation and the creation, cloning and templating of project folders on disk. One
 * lazily created instance reads its root paths from ApplicationSettings; its constructor makes
 * sure the projects root exists and fills both observable caches, and callers rerun the Enumerate
 * methods to refresh them. Name checks read those caches, so they are only as current as the last
 * enumeration. The sandbox, clone and template operations share the recursive CopyAll, and they
 * report failures in a message box before returning false or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Reflection;
using WelriRa.Settings;

namespace WelriRa
{
    public class ProjectManager
    {
        /// <summary>
        /// Record of one project or template folder: its directory name and the folder's creation
        /// and last-write times.
        /// </summary>
        public class ProjectInfo
        {
            private String name;
            public String Name { get { return name; } set { name = value; }}
            private DateTime createdDate;
            public DateTime Created { get { return createdDate; } set { createdDate = value; }}
            private DateTime modifiedDate;
            public DateTime Modified { get { return modifiedDate; } set { modifiedDate = value; }}
        }

        /// <summary>
        /// The Enumerate methods clear and refill these collections in place rather than replacing
        /// them, so any holder of the collection object gets collection-change notifications.
        /// </summary>
        ObservableCollection<ProjectInfo> projectCache = new ObservableCollection<ProjectInfo>();
        ObservableCollection<ProjectInfo> templateCache = new ObservableCollection<ProjectInfo>();

        // Bad directory name characters
        private static String s_badDirNameChars = "\\/:*?\"<>|";

        /// <summary>
        /// Display name of the placeholder entry that EnumerateTemplates adds first to the template
        /// cache; it has no directory behind it, and its dates keep their default values.
        /// </summary>
        public static String PROJECT_NONE_STRING = "<None>";

        // Our singleton instance
        private static ProjectManager s_singleton = null;

        // Root directory of the project templates.
        private String templatesRootDir;

        private const string SVN_DIRECTORY_NAME = ".svn";

        private String projectSandboxDir;
        private static String PROJECT_SANDBOX_DIR_NAME = "ProjectSandbox";

        // Instance accessor
        public static ProjectManager Singleton
        {
            // The instance is created on first access, and the constructor runs both enumerations,
            // so that first call also reads the disk.
            get
            {
                if (null == s_singleton)
                {
                    s_singleton = new ProjectManager();
                }
                return s_singleton;
            }
        }

        ProjectManager()
        {
            Trace.WriteLine("ProjectsDir = '" + ApplicationSettings.Singleton.ProjectsDir + "'");

            templatesRootDir = ApplicationSettings.Singleton.TemplatesDir;
            Trace.WriteLine("templatesRootDir = '" + templatesRootDir + "'");

            projectSandboxDir = Path.Combine(ApplicationSettings.Singleton.TempDir, PROJECT_SANDBOX_DIR_NAME);
            Trace.WriteLine("projectSandboxDir = '" + projectSandboxDir + "'");

            // Make sure the root directory exists
            DirectoryInfo projectsRootInfo = new DirectoryInfo(ApplicationSettings.Singleton.ProjectsDir);
            // Only the projects root is created; a missing templates root makes GetDirectories
            // throw inside EnumerateTemplates, where the exception is caught and only the
            // placeholder entry remains.
            if (!projectsRootInfo.Exists)
            {
                projectsRootInfo.Create();
            }

            EnumerateProjects();
            EnumerateTemplates();
        }

        // Accessors
        public String ProjectsRootDir
        {
            // This is read from settings on every access, unlike TemplatesRootDir, which the
            // constructor captures once.
            get
            {
                return ApplicationSettings.Singleton.ProjectsDir;
            }
        }

        public String TemplatesRootDir
        {
            get
            {
                return templatesRootDir;
            }
        }

        public String ProjectSandboxDir
        {
            get
            {
                return projectSandboxDir;
            }
        }

        public ObservableCollection<ProjectInfo> ProjectCache
        {
            get
            {
                return projectCache;
            }
        }

        // Accessors
        public ObservableCollection<ProjectInfo> TemplateCache
        {
            get
            {
                return templateCache;
            }
        }

        public void EnumerateProjects()
        {
            try
            {
                // Because the cache is cleared first, a failure in GetDirectories leaves it empty
                // instead of stale.
                Clear();
                string[] files = Directory.GetDirectories(ApplicationSettings.Singleton.ProjectsDir);

                foreach (String dir in files)
                {
                    // Only subdirectories containing project.cdp count; the name recorded is the
                    // directory name, and the file itself is not read.
                    if (File.Exists(dir + "\\project.cdp"))
                    {
                        DirectoryInfo d = new DirectoryInfo(dir);
                        ProjectInfo pi = new ProjectInfo();
                        pi.Name = d.Name;
                        pi.Created = d.CreationTime;
                        pi.Modified = d.LastWriteTime;
                        projectCache.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and swallowed, so callers get no sign
                // that the cache may be incomplete.
                Console.WriteLine(MethodInfo.GetCurrentMethod().Name + ": exception " + ex);
            }
        }

        public void EnumerateTemplates()
        {
            try
            {
                ClearTemplate();

                ProjectInfo pi = new ProjectInfo();
                pi.Name = PROJECT_NONE_STRING;
                templateCache.Add(pi);

                string[] files = Directory.GetDirectories(templatesRootDir);
                foreach (String dir in files)
                {
                    if (File.Exists(dir + "\\project.cdp"))
                    {
                        DirectoryInfo d = new DirectoryInfo(dir);
                        pi = new ProjectInfo();
                        pi.Name = d.Name;
                        pi.Created = d.CreationTime;
                        pi.Modified = d.LastWriteTime;
                        templateCache.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(MethodInfo.GetCurrentMethod().Name + ": exception " + ex);
            }
        }

        public void Clear()
        {
            projectCache.Clear();
        }

        public void ClearTemplate()
        {
            templateCache.Clear();
        }

        public bool IsProjectNameUnique(String projectName)
        {
            foreach (ProjectInfo pi in projectCache)
            {
                // The comparison ignores case under the current culture, so 'Demo' and 'DEMO'
                // clash; IsProjectNameValid rejects null and empty names before calling this.
                if (projectName.Equals(pi.Name, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsTemplateNameUnique(String templateName)
        {
            foreach (ProjectInfo pi in templateCache)
            {
                if (templateName.Equals(pi.Name, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Three checks run in order: empty, duplicate, then forbidden characters. The first
        /// failure sets errorMessage and returns false, and success sets errorMessage to null. For
        /// example, an untaken name 'a/b' fails on '/', and the message lists all nine forbidden
        /// characters.
        /// </summary>
        public bool IsProjectNameValid(String projectName, out String errorMessage)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                errorMessage = "You must specify a project name.";
                return false;
            }

            if (!IsProjectNameUnique(projectName))
            {
                errorMessage = "There is already a project named '" + projectName + "'.\nPlease enter a unique name.";
                return false;
            }

            foreach (char ch in projectName)
            {
                if (s_badDirNameChars.IndexOf(ch) != -1) // If character is in bad name chars
                {
                    errorMessage = "Invalid project name '" + projectName + "'.\nA project name may not contain any of the following characters:\n" + s_badDirNameChars;
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }

        public bool IsTemplateNameValid(String templateName, out String errorMessage)
        {
            if (String.IsNullOrEmpty(templateName))
            {
                errorMessage = "You must specify a template name.";
                return false;
            }

            if (!IsTemplateNameUnique(templateName))
            {
                errorMessage = "There is already a template named '" + templateName + "'.\nPlease enter a unique name.";
                return false;
            }

            foreach (char ch in templateName)
            {
                if (s_badDirNameChars.IndexOf(ch) != -1) // If character is in bad name chars
                {
                    errorMessage = "Invalid template name '" + templateName + "'.\nA template name may not contain any of the following characters:\n" + s_badDirNameChars;
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// An existing directory counts as success, so this also serves as an ensure-exists call;
        /// only a failed creation returns false, after a message box.
        /// </summary>
        public bool CreateProjectDir(String projectName)
        {
            String path = Path.Combine(ApplicationSettings.Singleton.ProjectsDir, projectName);
            if (Directory.Exists(path))
            {
                return true;
            }
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error creating project directory '" + path + "':\n" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Failures are only traced, so part of the sandbox may remain.
        /// </summary>
        public void DeleteProjectSandboxDir()
        {
            try
            {
                if (Directory.Exists(projectSandboxDir))
                {
                    Directory.Delete(projectSandboxDir, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not delete project sandbox dir: " + ex);
            }
        }

        /// <summary>
        /// Rebuilds the sandbox by deleting it, recreating it and copying just the gauges folder
        /// and the DataProfiles folder from projectDir. CopyAll skips a source folder that does not
        /// exist instead of treating it as an error.
        /// </summary>
        public bool InitializeProjectSandboxDir(String projectDir)
        {
            try
            {
                DeleteProjectSandboxDir();

                // Create the sandbox dir
                Directory.CreateDirectory(projectSandboxDir);

                DirectoryInfo source;
                DirectoryInfo target;

                // Copy gauges
                source = new DirectoryInfo(Path.Combine(projectDir, Gauge.GaugesRootDir));
                target = new DirectoryInfo(Path.Combine(projectSandboxDir, Gauge.GaugesRootDir));
                CopyAll(source, target);

                // Copy data profiles
                source = new DirectoryInfo(Path.Combine(projectDir, "DataProfiles"));
                target = new DirectoryInfo(Path.Combine(projectSandboxDir, "DataProfiles"));
                CopyAll(source, target);
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error initializing project sandbox directory '" + projectSandboxDir + "':\n" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If origProjectDir does not exist, CopyAll returns without copying and this still returns
        /// true.
        /// </summary>
        public bool CloneProject(String origProjectDir, String cloneProjectDir)
        {
            try
            {
                CopyAll(new DirectoryInfo(origProjectDir), new DirectoryInfo(cloneProjectDir));
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error copying from '" + origProjectDir + "' to '" + cloneProjectDir + "':\n" + e.Message);
                return false;
            }
            return true;
        }

        public Project CreateNewProjectFromTemplate(String projectName, String templateName)
        {
            // The source is the templateName folder under the settings' TemplatesDir, and the new
            // folder goes under the projects root.
            String projectDir = Path.Combine(Singleton.ProjectsRootDir, projectName);

            if (Singleton.CloneProject(Path.Combine(ApplicationSettings.Singleton.TemplatesDir,templateName), projectDir))
            {
                Project p = new Project (projectDir);
                // The copied project is loaded and saved before it is returned; if the copy fails,
                // the caller gets null after the message box.
                p.Load(true);
                p.Save(false);
                return p;
            }
            return null;
        }

        /// <summary>
        /// A template is written through Project, not copied whole: the project is loaded, pointed
        /// at templateDir through DirName and saved there, and after the using block disposes it,
        /// only the gauges folder is copied across.
        /// </summary>
        public bool SaveProjectAsTemplate(String origProjectDir, String templateDir)
        {
            try
            {
                if ( ! Directory.Exists(templateDir))
                {
                    Directory.CreateDirectory(templateDir);
                }
                using (Project p = new Project (origProjectDir))
                {
                    p.Load(true);
                    p.DirName = templateDir;
                    p.Save(true);
                }
                CopyAll(new DirectoryInfo(Path.Combine(origProjectDir, Gauge.GaugesRootDir)), new DirectoryInfo(Path.Combine(templateDir, Gauge.GaugesRootDir)));
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Error creating template from '" + origProjectDir + "' to '" + templateDir + "':\n" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges source into target: same-named files are overwritten, extra files already in
        /// target stay, and a missing source returns silently. Files are copied before subfolders,
        /// so for a source holding file x and subfolder B containing y, target gets x first, then B
        /// is created and y is copied into it.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if ( ! source.Exists)
            {
                return;
            }
            if (!target.Exists)
            {
                target.Create();
            }

            // Copy files
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy subdirectories
            foreach (DirectoryInfo subdir in source.GetDirectories())
            {
                // Skip SVN directories
                if (subdir.Name != SVN_DIRECTORY_NAME)
                {
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(subdir.Name);
                    CopyAll(subdir, nextTargetSubDir);
                }
            }
        }
    }
}
