/*
 * File-system helpers for recursive folder creation, recursive file deletion and logging a
 * folder's tree, plus path splitting done on strings alone. The disk operations catch exceptions
 * and log them with Debug.LogError instead of throwing. The exception is DeleteFile, whose errors
 * reach its caller; inside DeleteAllFilesInFolder, one failed delete ends the remaining deletes.
 * The path helpers only work on strings and never touch the disk.
 */
using UnityEngine;
using System;
using System.IO;

public class FileUtils
{
    public static void CreateDirectoryIfNeeded(string folderName)
    {
        try
        {
            DirectoryInfo di = new DirectoryInfo(folderName);

            if (di.Exists == false)
            {
                // Recurses up to the root, where GetDirectoryName returns null, so ancestors are
                // created before the folder itself.
                string parentFolder = Path.GetDirectoryName(folderName);

                if (parentFolder != null)
                {
                    // Create the parent folder.
                    FileUtils.CreateDirectoryIfNeeded(parentFolder);
                }

                // Create the folder specified.
                di.Create();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    public static void DeleteAllFilesInFolder(string folder)
    {
        try
        {
            DirectoryInfo di = new DirectoryInfo(folder);
            // Only files are deleted; the subfolders themselves remain.
            FileInfo[] fiList = di.GetFiles("*", SearchOption.AllDirectories);
    
            foreach (FileInfo fi in fiList)
            {
                string path = fi.FullName;
    
                // Delete the file.
                DeleteFile(path);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    public static void DeleteFile(string fullPath)
    {
        if (File.Exists(fullPath))
        {
            FileInfo info = new FileInfo(fullPath);
            // Clearing attributes such as read-only first lets File.Delete remove the file.
            info.Attributes = FileAttributes.Normal;
    
            File.Delete(info.FullName);
        }
    }

    public static void LogDirectoryContentsBecauseSteveJobsSucks(string path)
    {
        try
        {
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] fiList = di.GetFiles("*", SearchOption.AllDirectories);
    
            foreach (FileInfo fi in fiList)
            {
                Debug.LogWarning("Found: " + fi.FullName);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception trying to log dir contents: " + ex.Message);
        }
    }

    public static string GetDirectoryFromPath(string path)
    {
        // Example: "a/b/c.txt" gives "a/b"; a path with no separator is returned unchanged.
        int lastIndex = path.LastIndexOfAny(new char[] { '/', '\\' });
    
        if (lastIndex > -1)
        {
            return path.Substring(0, lastIndex);
        }
    
        return path;
    }

    public static string GetFilenameFromPath(string path)
    {
        // Only '/' counts as a separator here. Example: "dir/name.png" gives start 4 and dot 8,
        // which yields "name".
        int startIndex = Mathf.Clamp(path.LastIndexOf('/') + 1, 0, path.Length);
        int length = path.LastIndexOf('.');
    
        // With no dot, or a leading dot, the name runs to the end of the string: "dir/.hidden"
        // gives ".hidden", and "dir/" gives an empty string.
        if (length <= startIndex)
        {
            length = path.Length;
        }

        return (length <= startIndex) ? string.Empty : path.Substring(startIndex, length - startIndex);
    }

    public static string AppendToFilename(string path, string appendage)
    {
        int length = path.LastIndexOf('.');
    
        if(length < 0)
            return path;
    
        // Example: "a/b.png" with "_x" gives "a/b_x.png"; a path with no dot is returned
        // unchanged.
        return path.Substring(0, length) + appendage + path.Substring(length);
    }
}
