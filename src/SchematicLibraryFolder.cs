/*
 * Builds one named folder of schematic entries from a directory. It first converts files with the
 * .custom extension to the copy-paste extension by copying and then deleting them. It then creates
 * one CopyPasteEntry per copy-paste file, named by the file name without its extension, loads it
 * and adds it to maSchematics.
 */
using System.IO;
using System.Collections.Generic;

using UnityEngine;

public class SchematicLibraryFolder
{
    public string mName;
    public List<CopyPasteEntry> maSchematics;

    public SchematicLibraryFolder()
    {
    }

    public void Load(string cpPath, string lName)
    {
        mName = lName;

        // Load expects maSchematics to be null; an existing list is only reported, then replaced.
        if (maSchematics != null)
        {
            Debug.LogError("Error, you didn't clear down the library before Load?");
        }

        maSchematics = new List<CopyPasteEntry>();

        DirectoryInfo dirInfo = new DirectoryInfo(cpPath);
        FileInfo[] files = dirInfo.GetFiles("*" + CopyPasteManager.COPY_PASTE_EXT);
        FileInfo[] oldCustoms = dirInfo.GetFiles("*.custom");

        if (oldCustoms.Length > 0)
        {
            Debug.Log("Renaming " + oldCustoms.Length + " outdated customs in folder " + cpPath);
        }

        for (int i = 0; i < oldCustoms.Length; i++)
        {
            string newFilename = oldCustoms[i].FullName;
            int fnLength = newFilename.Length;
            // Seven characters is the length of ".custom", so this swaps that extension for
            // COPY_PASTE_EXT; an existing file of the new name is overwritten.
            newFilename = newFilename.Remove(fnLength - 7, 7);
            newFilename += CopyPasteManager.COPY_PASTE_EXT;

            Debug.Log("Copying [" + oldCustoms[i].FullName + "] to [" + newFilename + "]");
            File.Copy(oldCustoms[i].FullName, newFilename, true);
            File.Delete(oldCustoms[i].FullName);
        }

        for (int i = 0; i < files.Length; i++)
        {
            CopyPasteEntry ce = new CopyPasteEntry();

            ce.mName = files[i].Name;
            int fnLength = ce.mName.Length;
            ce.mName = ce.mName.Remove(fnLength - CopyPasteManager.COPY_PASTE_EXT.Length, CopyPasteManager.COPY_PASTE_EXT.Length);

            string filename = cpPath;
            ce.Load(filename);

            maSchematics.Add(ce);
        }

        Debug.Log("Schematic Folder [" + mName + "] loaded " + files.Length + " entries.");

    }


}
