/*
 * Loads each *.lang file in a folder as a translation table named by its file name without
 * extension, so en.lang becomes "en". It looks up text by key and falls back to the key itself.
 * The public lang field selects the table for the one-argument getIt and starts as "zh".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VWC.lang
{
    public class LanguageHelper
    {
        private Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
        public string lang = "zh";

        public LanguageHelper(string path)
        {
            foreach (string item in Directory.GetFiles(path, "*.lang"))
            {
                Dictionary<string, string> lg = new Dictionary<string, string>();
                using (StreamReader sr = new StreamReader(item, Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        // Splitting on quote-comma-quote keeps commas inside the text. For
                        // example, "ok","Yes, go" splits into "ok and Yes, go", which trim to ok
                        // and Yes, go.
                        string[] line = sr.ReadLine().Split(new string[] { "\",\"" }, StringSplitOptions.None);

                        line[0] = line[0].Trim('"');
                        if (line.Length < 2)
                        {
                            // A line without the separator maps the key to itself. With repeated
                            // keys the first occurrence wins and later ones are ignored, so unlike
                            // MatrixHelper this never throws.
                            if (!lg.Keys.Contains(line[0]))
                            {
                                lg.Add(line[0], line[0]);
                            }
                        }
                        else
                        {
                            if (!lg.Keys.Contains(line[0]))
                            {
                                lg.Add(line[0], line[1].Trim('"'));
                            }
                        }
                    }

                    languages.Add(Path.GetFileNameWithoutExtension(item), lg);
                }
            }
        }

        /// <summary>
        /// An unknown language or key returns the key unchanged, so a missing translation shows the
        /// key text.
        /// </summary>
        public string getIt(string lang, string key)
        {
            if (languages.Keys.Contains(lang) && languages[lang].Keys.Contains(key))
            { return languages[lang][key]; }
            return key;
        }

        public string getIt(string key)
        {
            if (languages.Keys.Contains(this.lang) && languages[this.lang].Keys.Contains(key))
            { return languages[this.lang][key]; }
            return key;
        }
    }
}
