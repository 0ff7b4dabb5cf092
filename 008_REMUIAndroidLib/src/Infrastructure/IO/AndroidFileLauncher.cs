/*
 * Opens a file in another app through an ACTION_VIEW intent, and also serves as the app's
 * FileProvider for that purpose. OpenAsync runs on the main thread. Files inside the app's own
 * storage folders are shared directly. Any other file is first copied into a fresh folder under
 * the cache directory. From API 24 the target app gets a content URI from this provider; older
 * versions get a plain file URI. In both cases the target app receives a temporary read grant.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using REMUI.Common.Infrastructure.Web.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using File = Java.IO.File;
using IOFile = System.IO.File;

namespace REMUI.Android.Lib.Infrastructure.IO;

/// <summary>
/// The authority here and _authority must match, because GetUriForFile looks the provider up by
/// authority. The file must also lie under a root listed in the paths resource, or GetUriForFile
/// throws.
/// </summary>
[ContentProvider(new[] { "${applicationId}.fileProvider" },
        Name = "remui.fileProvider",
        Exported = false,
        GrantUriPermissions = true)]
[MetaData("android.support.FILE_PROVIDER_PATHS",
        Resource = "@xml/remui_file_paths")]
public class AndroidFileLauncher : FileProvider, IFileLauncher
{
    private const string OcbTemFilesRootName = $"ocb_temp_files";

    // Built from the runtime package name so that it resolves to the same value as the manifest
    // placeholder above.
    private readonly string _authority = $"{Platform.AppContext.PackageName}.fileProvider";


    public async Task OpenAsync(string filePath)
    {

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var file = new File(new ReadOnlyFile(filePath).FullPath);

            // Files outside the app's folders are copied first, so the URI below always points at
            // a location this app controls.
            if (!IsFileInPackageLocation(filePath))
            {
                var temporaryFile = GetOcbTemporaryFile(Platform.AppContext.CacheDir, new ReadOnlyFile(filePath).FileName);
                // The destination folder has just been created with a new GUID, so the copy never
                // collides with an existing file.
                IOFile.Copy(new ReadOnlyFile(filePath).FullPath, temporaryFile.CanonicalPath);
                file = temporaryFile;
            }

            var intent = new Intent(Intent.ActionView);
            // NewTask is needed because the activity is started from the application context, not
            // from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            // Below API 24 a file URI is used instead of a content URI. On those versions
            // GetUriForFile and the read grant are not involved.
            var uri = HasApiLevel(BuildVersionCodes.N) ? GetUriForFile(Platform.AppContext, _authority, file) : global::Android.Net.Uri.FromFile(file);
            intent.SetDataAndType(uri, new ReadOnlyFile(filePath).ContentType);

            Platform.AppContext.StartActivity(intent);
        });
    }

    // Compares raw SDK integers. For example, on API 24 with N (24) the method returns true.
    private bool HasApiLevel(BuildVersionCodes versionCode) => (int)global::Android.OS.Build.VERSION.SdkInt >= (int)versionCode;

    private bool IsFileInPackageLocation(string filename)
    {
        // Canonicalizing resolves symbolic links and ".." so that the prefix check compares real
        // locations.
        filename = new File(filename).CanonicalPath;

        var validLocations = new List<string>
        {
            Platform.AppContext
            ?.GetExternalFilesDir(null)
            ?.CanonicalPath,
            Platform.AppContext
            ?.ExternalCacheDir
            ?.CanonicalPath,
            Platform.AppContext
            ?.FilesDir
            ?.CanonicalPath,
        };

        //Fix for Android 23 & 24 issue
        if (HasApiLevel(BuildVersionCodes.N))
        {
            // On API 24 and higher, files already in CacheDir count as in-package and are shared
            // without a copy.
            validLocations.Add(Platform.AppContext
                ?.CacheDir
                ?.CanonicalPath);
        }

        foreach (var path in validLocations)
        {
            // A separator is appended to the file path before the prefix test. For example,
            // "/data/user/0/pkg/files/a.pdf" becomes ".../a.pdf/", which starts with
            // "/data/user/0/pkg/files" ignoring case, so the file is accepted. Blank or null roots
            // are skipped.
            if (!string.IsNullOrWhiteSpace(path) && (File.Separator == null || filename.EndsWith(File.Separator) ? filename : filename + File.Separator).StartsWith(path, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    // Returns a file path under root/ocb_temp_files/<32 hex digit GUID>/fileName. Each call gets
    // its own subfolder, so two files with the same name do not overwrite each other. The file
    // itself is not created here.
    private static File GetOcbTemporaryFile(File root, string fileName)
    {
        var directory = new File(root, OcbTemFilesRootName);
        directory.Mkdirs();
        // DeleteOnExit only schedules removal for when the Java VM shuts down. Copies stay in the
        // cache folder while the app runs.
        directory.DeleteOnExit();

        var subDirectory = new File(directory, Guid.NewGuid().ToString("N"));
        subDirectory.Mkdirs();
        subDirectory.DeleteOnExit();

        var file = new File(subDirectory, fileName);
        file.DeleteOnExit();

        return file;
    }
}
