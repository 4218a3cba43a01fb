/*
 * Reads the WAV path, grammar path and rule count from the command line, then runs the recognition
 * form until it exits.
 */
using System;
using System.Windows.Forms;

namespace CommandLineRecognizer
{
    class Program
    {
        static string wavFilename;
        static string grammarFilename;
        static int numRules;

        [STAThread]
        static void Main(string[] args)
        {
            wavFilename = args[0];
            grammarFilename = args[1];
            numRules = int.Parse(args[2]);

            Application.Run(new DummyForm(wavFilename, grammarFilename, numRules));
        }
    }
}
