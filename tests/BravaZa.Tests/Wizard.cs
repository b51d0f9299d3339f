using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calravia.common.utils;
using calravia.BravaZa.parameters;
using calravia.BravaZa.steps;
using calravia.BravaZa.utility;

namespace calravia.BravaZa.Tests
{
    /// <summary>
    /// Makes device folders and job files, and walks the wizard window as a user would.
    /// </summary>
    internal static class Wizard
    {
        /// <summary>Captions of the message boxes the last walk closed.</summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>What the transfer step showed when the last walk finished it.</summary>
        public static string Status;

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bravaza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A device folder with the given device.txt lines, used by every connection.</summary>
        public static string Device(params string[] info)
        {
            string device = NewFolder();
            File.WriteAllLines(Path.Combine(device, "device.txt"), info);
            Environment.SetEnvironmentVariable("BTESU_DEVICE_DIR", device);
            return device;
        }

        /// <summary>Writes an extra file (.xtz) of the given Dir and ID.</summary>
        public static string Extra(string folder, string name, int dir, string id)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, string.Format("<extra><Dir>{0}</Dir><ID>{1}</ID><V>1</V><R>2</R><B>3</B></extra>", dir, id));
            return path;
        }

        /// <summary>A job file for one device, its conf being conf.zip in tmp, the output out.xml there.</summary>
        public static XMLHelper Job(OperationType operation, SupportedProtocol protocols, string tmp, MultiDeviceInfo device = null)
        {
            XMLHelper job = new XMLHelper("caption", "en", tmp, tmp, "1.0", "", "", "", "conf.zip", tmp, 0, 0, 0, "001", null,
                Path.Combine(tmp, "out.xml"));
            job.Operation = operation;
            job.DefaultAllowedProtocols = protocols;
            job.SetPasswords("cpwd", "fpwd", "", "", "", "", "", "", "", "", "", "");
            job.SetDevice("", "", "1", 1, 1, 1, 1);
            job.AddMultiDeviceInfo(device ?? new MultiDeviceInfo(0));
            return job;
        }

        /// <summary>A device whose job lists the files to send and the rules.</summary>
        public static MultiDeviceInfo Tx(List<BTFileInfo> files, params ExtraFileRule[] rules)
        {
            return new MultiDeviceInfo(0, files, new List<BTFileInfo>(), rules.ToList(), "", "", "", "");
        }

        /// <summary>
        /// Runs the job through BravaZa.RunEmbedded while a timer walks the window: on each step
        /// it calls atStep, which may fill the step in or move, then presses Next, until Finish on
        /// the transfer step closes the window. Message boxes are closed and their captions kept.
        /// Returns the steps in the order they were shown.
        /// </summary>
        public static List<Step> Run(XMLHelper job, Action<Form, Step> atStep = null)
        {
            return Walk(() => new BravaZa().RunEmbedded("caption", job.GetXmlDocument()), atStep);
        }

        /// <summary>Walks the window that run shows, as Run does.</summary>
        public static List<Step> Walk(Action run, Action<Form, Step> atStep = null)
        {
            List<Step> shown = new List<Step>();
            Messages.Clear();
            Status = null;
            DateTime deadline = DateTime.Now.AddSeconds(60);
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                List<Form> boxes = Application.OpenForms.Cast<Form>().Where(f => !(f is FormBravaZa) && !(f is WaitForm)).ToList();
                foreach (Form box in boxes)
                {
                    Messages.Add(box.Text);
                    box.Close();
                }
                FormBravaZa form = Application.OpenForms.OfType<FormBravaZa>().FirstOrDefault();
                if (boxes.Count > 0 || form == null || WizardParametersManager.GetInstance().IsRunning()) return;
                Step step = WizardParameter.CurrentStep;
                if (DateTime.Now > deadline)
                {
                    form.Close();
                    return;
                }
                if (shown.Count == 0 || shown[shown.Count - 1] != step) shown.Add(step);
                if (step == Step.DataTransfer) Status = Find<Label>(form, "labelStatus").Text;
                if (atStep != null) atStep(form, step);
                // Posted, so that a message box it opens runs outside this tick and the next ticks close it.
                if (WizardParameter.CurrentStep == step) form.BeginInvoke((MethodInvoker)Find<Button>(form, "buttonNext").PerformClick);
            };
            timer.Start();
            try
            {
                run();
            }
            finally
            {
                timer.Dispose();
            }
            return shown;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}
