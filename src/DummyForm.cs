/*
 * Runs speech recognition of a WAV file against a grammar inside an invisible form, so that the
 * Windows Forms message loop can deliver the recognizer's events. The constructor stores the
 * arguments and starts recognition at once. A Recognition event writes the recognized string to
 * the console and exits the loop. Done writes "?" only if no recognition arrived. Errors print
 * "ERROR: " followed by the exception message and end the program.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CommandLineRecognizer
{
    public class DummyForm : Form
    {
        private string wavFilename;
        private string grammarFilename;
        private int numRules;
        private Grace.WavRecognizer wavRecognizer;
        /// <summary>
        /// Set by Recognition so that Done prints "?" only when nothing was recognized.
        /// </summary>
        private bool recognized;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DummyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "DummyForm";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "DummyForm";
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;

        public DummyForm(string wavFilename, string grammarFilename, int numRules)
        {
            try
            {
                this.wavFilename = wavFilename;
                this.grammarFilename = grammarFilename;
                this.numRules = numRules;
                InitializeComponent();
                Recognize();
            }
            catch (System.Exception e)
            {
                System.Console.Write("ERROR: " + e.Message);
                System.Windows.Forms.Application.Exit();
            }
        }

        private void Recognize()
        {
            try
            {
                wavRecognizer = new Grace.WavRecognizer(grammarFilename, numRules);
                // Both handlers are attached before RecognizeFile, so events raised during the
                // file run are not missed.
                wavRecognizer.Recognition += new EventHandler(this.Recognition);
                wavRecognizer.Done += new EventHandler(this.Done);
                wavRecognizer.RecognizeFile(wavFilename);
            }
            catch (System.Exception e)
            {
                System.Console.Write("ERROR: " + e.Message);
                // Application.Exit is ignored before Application.Run starts the message loop.
                System.Environment.Exit(0);
            }
        }

        private void Recognition(object sender, EventArgs eventArgs)
        {
            Grace.WavRecognizer.RecognitionEventArgs recognitionEventArgs = eventArgs as Grace.WavRecognizer.RecognitionEventArgs;
            recognized = true;
            System.Console.Write(recognitionEventArgs.RecognizedString);
            // Ends the message loop started by Application.Run in Main, so the program exits after
            // the first result.
            System.Windows.Forms.Application.Exit();
        }

        private void Done(object sender, EventArgs eventArgs)
        {
            if (!recognized)
            {
                System.Console.Write("?");
                System.Windows.Forms.Application.Exit();
            }
        }
    }
}
