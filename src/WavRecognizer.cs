/*
 * Rewrites a JSGF grammar so that only its first numRules public rules are active, writes the
 * result to a temporary file and runs pocketsphinx_continuous on a wav file with it. Standard
 * output carries the hypotheses, and standard error carries the log that supplies the message when
 * the process fails. Results reach subscribers as a Recognition event and then a Done event, both
 * posted to the synchronization context of the thread that called RecognizeFile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Grace
{
    /// <summary>
    /// Recognizes a wav file against a JSGF grammar by running Debian's pocketsphinx_continuous.
    /// </summary>
    public class WavRecognizer
    {
        private string grammarFilename;
        /// <summary>
        /// How many leading public rules stay active; if the grammar has fewer, all of them are
        /// kept.
        /// </summary>
        private int numRules;

        public event EventHandler Recognition;
        public event EventHandler Done;

        public class RecognitionEventArgs : EventArgs
        {
            public string RecognizedString { get; set; }
        }

        public WavRecognizer(string grammarFilename, int numRules)
        {
            this.grammarFilename = grammarFilename;
            this.numRules = numRules;
        }

        public void RecognizeFile(string wavFilename)
        {
            string grammar = File.ReadAllText(grammarFilename);
            // pocketsphinx listens for one public rule, so every public rule becomes private and the
            // first numRules become alternatives of a single new public rule.
            Regex publicRule = new Regex(@"public\s+(<[^>]+>)");
            // With public rules <a>, <b> and <c> and numRules 2, active holds <a> and <b>, and the
            // appended rule reads "<a> | <b>".
            string[] active = publicRule.Matches(grammar).Cast<Match>()
                .Take(numRules).Select(m => m.Groups[1].Value).ToArray();
            grammar = publicRule.Replace(grammar, "$1");
            grammar += "\npublic <graceActiveRules> = " + string.Join(" | ", active) + ";\n";
            // The finally block deletes this file even if writing it or starting the process
            // throws.
            string tempGrammar = Path.GetTempFileName();
            string output, log;
            int exitCode;
            try
            {
                File.WriteAllText(tempGrammar, grammar);
                ProcessStartInfo startInfo = new ProcessStartInfo("pocketsphinx_continuous",
                    "-infile \"" + wavFilename + "\" -jsgf \"" + tempGrammar + "\"");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                using (Process process = Process.Start(startInfo))
                {
                    // Standard error is drained in the background while standard output is read,
                    // so neither pipe can fill up and stall the child.
                    var errorRead = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    log = errorRead.Result;
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            finally
            {
                File.Delete(tempGrammar);
            }
            if (exitCode != 0)
            {
                // Takes the first FATAL or ERROR log line that names a quoted file and a line
                // number; group 1 is its message.
                Match error = Regex.Match(log, @"^(?:FATAL|ERROR): ""[^""]*"", line \d+: (.*)$", RegexOptions.Multiline);
                throw new Exception(error.Success ? error.Groups[1].Value.Trim() : "pocketsphinx exited with code " + exitCode);
            }
            // Handlers run later on this context, not inside this call.
            SynchronizationContext context = SynchronizationContext.Current;
            // One Recognition a file: the first utterance, as the form prints one and exits.
            foreach (string hypothesis in output.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).Take(1))
            {
                context.Post(state => Recognition?.Invoke(this, new RecognitionEventArgs { RecognizedString = hypothesis }), null);
            }
            // Done is posted even when no hypothesis was found.
            context.Post(state => Done?.Invoke(this, EventArgs.Empty), null);
        }
    }
}
