/*
 * Keeps a sorted, duplicate-free set of address strings, saved one per line in a file under the
 * user's application data folder. The constructor loads that file and copies the set into an
 * autocomplete collection. add inserts one entry and rewrites the whole file, and get refills a
 * collection from the set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

class ip_history
{
    private static string FILE_NAME = @"\ngara.dat";
    private String m_file = "";
    private SortedSet<string> m_list = new SortedSet<string>();

    public ip_history(AutoCompleteStringCollection string_collection)
    {
        string folderpath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Drabetec");
        Directory.CreateDirectory(folderpath);
        // FILE_NAME's leading backslash supplies the path separator, so plain concatenation is
        // used here.
        m_file = folderpath + FILE_NAME;
        // Must run before get so that the collection shows the saved entries.
        open_file();
        get(string_collection);
    }

    public void add(String address)
    {
        // CreateText empties the file, so every call writes back the full set in sorted order.
        StreamWriter file = File.CreateText(m_file);
        try
        {
            m_list.Add(address);
            foreach (string i in m_list)
            {
                file.WriteLine(i);
            }
        }
        finally
        {
            if (file != null) { ((IDisposable)file).Dispose(); }
        }

        // Why do I do this?
        GC.KeepAlive(this);
    }

    public void get(AutoCompleteStringCollection entries)
    {
        // Cleared first so that repeated calls do not add entries twice.
        entries.Clear();
        foreach (string i in m_list)
        {
            entries.Add(i);
        }

        // Why do I do this?
        GC.KeepAlive(this);
    }
    
    private void open_file()
    {
        if (File.Exists(m_file)) // So shall we open it then...
        {
            // Attach text reader to the stream
            StreamReader file = File.OpenText(m_file);
            try
            {
                string str = "";
                while (((!(str == null))))
                {
                    str = file.ReadLine();
                    if ((str != null)) { m_list.Add(str); }
                }
            }
            finally
            {
                if (file != null) { ((IDisposable)file).Dispose(); }
            }
        }

        // Why do I do this?
        GC.KeepAlive(this);
    }
}
