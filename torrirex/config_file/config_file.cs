/*
 * Reads and writes an INI-style settings file of "[section]" headers and "key=value" lines, where
 * a key under a header gets the name "section/key" in the settings collection. Loading feeds each
 * line through details.read_line and adds every value under its full name. Storing replays the old
 * file's lines in order, puts in the collection's current values, adds keys the file lacks and
 * writes the result. The path-based store writes a temporary file in the same directory, keeps the
 * old file as ".bak" and then moves the new file into place. An optional on_format handler may
 * change each output line.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace torrirex.config_file
{
    public class config_file : config_file_interface
    {
        /// <summary>
        /// Raised for every output line just before it is written, with the record type, the record
        /// payload and the formatted text; the handler's return value is what gets written.
        /// </summary>
        public event format_handler on_format;
        public config_file(string filename)
        {
            this.file_name_ = filename;
        }
        /// <summary>
        /// Output goes to a temporary file first, so a failure while writing leaves the existing
        /// file as it was; the reader and writer are both closed before any file is replaced.
        /// </summary>
        public config_file store(config_settings_interface 
          dictionary)
        {
            string temp_file_name = utils.file_utilities.gen_temp_file_name(
                Path.GetDirectoryName(file_name_), "tmp");
            StreamReader reader = null;
            StreamWriter writer = null;
            try
            {
                // A missing file gives a null reader, which the inner store treats as an empty
                // file, so only the collection's entries are written.
                reader 
                    = File.Exists(file_name_) 
                    ? new StreamReader(file_name_) : null;
                writer = new StreamWriter(temp_file_name);
                store(dictionary, reader, writer);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (writer != null)
                    writer.Close();
            }
            // The previous file is copied over any earlier ".bak" and deleted before the move,
            // because File.Move fails when the target name already exists.
            if(File.Exists(file_name_))
            {
                File.Copy(file_name_, file_name_ + ".bak", true);
                File.Delete(file_name_);
            }
            File.Move(temp_file_name, file_name_);
            return this;
        }
        /// <summary>
        /// Rewrites the existing lines in order and keeps comments, blanks and sections. A value
        /// whose key is missing from the dictionary is dropped. Keys that are new go before the
        /// first section header, so they stay outside every section.
        /// </summary>
        public config_file store(config_settings_interface 
          dictionary, TextReader reader, TextWriter writer)
        {
            // recs holds the output lines in order as (record_type, payload) pairs; stored_names
            // holds the full names already written, so they are not added a second time.
            List<utils.pair> recs = new List<utils.pair>();
            StringCollection stored_names = new StringCollection();
            HybridDictionary key_sections = new HybridDictionary();
            string current_section_name = null;
            if (reader != null)
            {
                utils.pair rec;
                while ((rec = config_file_details.details.read_line(reader)) != null)
                {
                    // A header becomes the current section for the values below it, and it is
                    // always kept, even when every value under it is dropped.
                    if((record_type)rec.first == record_type.Section && rec.second != null)
                    {
                        current_section_name = rec.second as string;
                        recs.Add(rec);
                    }
                    else if((record_type)rec.first == record_type.Value)
                    {
                        // Example: key "port" read under "[net]" is looked up as "net/port"; a key
                        // above the first header is looked up as plain "port".
                        string name = apply_section_name((rec.second as utils.pair).first as string, current_section_name);
                        // A null from the collection drops the line. Otherwise the key text stays
                        // as read and only the value is replaced.
                        if(dictionary[name] != null)
                        {
                            (rec.second as utils.pair).second = dictionary[name];
                            recs.Add(rec);
                            stored_names.Add(name);
                            if(!String.IsNullOrEmpty(current_section_name))
                            {
                                key_sections[(rec.second as utils.pair).first as string] = current_section_name;
                            }
                        }
                    }
                    else
                    {
                        // Comments, blanks and lines that read_line could not classify keep their
                        // original text.
                        recs.Add(rec);
                    }
                }
            }
            // New keys go at the first header's index, or at the end if there is none; at++ keeps
            // them in collection order. Example: [comment, "[net]", ...] gives at = 1. A new
            // "net/port" is written literally as "net/port=..." above all headers and reads back
            // under the same name.
            int at = recs.FindIndex(r => (record_type)r.first == record_type.Section);
            if (at < 0)
                at = recs.Count;
            // Enumerating the collection yields key strings.
            foreach (string name in dictionary)
            {
                if (stored_names.IndexOf(name) == - 1)
                {
                    recs.Insert(at++, new utils.pair(record_type.Value,
                      new utils.pair(name,
                        dictionary[name]
                      )
                    )
                    );
                }
            }
            // The writer stays open: it belongs to the caller.
            {
                foreach (utils.pair rec in recs)
                {
                    // Values are rebuilt as "key=value" with no spaces, so the original spacing
                    // around '=' is not kept.
                    string line = "";
                    if ((record_type)rec.first == record_type.Section)
                    {
                        line = String.Format("[{0}]", rec.second);
                    }
                    else if ((record_type)rec.first == record_type.Value)
                    {
                        line = String.Format("{0}={1}", 
                            (rec.second as utils.pair).first as string,
                            (rec.second as utils.pair).second as string);
                    }
                    else
                    {
                        line = rec.second as string;
                    }
                    
                    if(this.on_format != null)
                    {
                        // The handler gets the raw payload: the section name, the (key, value)
                        // pair, or the original line.
                        line = this.on_format(((record_type)rec.first), rec.second, line);
                    }
                    
                    writer.WriteLine(line);
                }
            }
            return this;
        }
        /// <summary>
        /// Returns an empty collection when the file does not exist; otherwise it opens the file
        /// read-only and lets other readers share it.
        /// </summary>
        public virtual config_settings_interface load()
        {
           config_settings_interface res = 
             new config_settings();
           if (File.Exists(file_name_))
           {
             using (StreamReader reader = new StreamReader(
                               new FileStream(file_name_,
                               FileMode.Open, FileAccess.Read, FileShare.Read
                               )
                    ))
             {
               res = load(reader);
             }
           }
           return res;
        }
        /// <summary>
        /// Values above the first header are added under their bare key; later values take the most
        /// recent header's name as prefix.
        /// </summary>
        public static config_settings_interface load(TextReader 
          reader)
        {
            config_settings res = new config_settings();
            string section = null;
            utils.pair rec;
            while ((rec = config_file_details.details.read_line(reader)) != null)
            {
                if((record_type)rec.first == record_type.Section && rec.second != null)
                {
                    section = rec.second as string;
                }
                if ((record_type)rec.first == record_type.Value && rec.second != null)
                {
                    res.Add(
                        apply_section_name((string)(rec.second as utils.pair).first, section),
                        (rec.second as utils.pair).second as string
                    );
                }
            }
            return res;
        }
        /// <summary>
        /// Example: ("port", "net") gives "net/port"; a null or empty section, such as from "[]",
        /// leaves "port".
        /// </summary>
        private static string apply_section_name(string record, string section)
        {
            if(!string.IsNullOrEmpty(section))
            {
                return string.Format("{0}/{1}", section, record);
            }
            return record;
        }
        public string file_name
        {
            get { return file_name_; }
        }
        private readonly string file_name_;
    }
}
