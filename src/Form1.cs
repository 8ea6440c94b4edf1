/*
 * Shows the rotator's sky and mechanical positions in a window and lets the user ask for a return
 * to zero. A 250 ms timer reads the driver's static positions on a pool thread and moves each text
 * box update onto the window's own thread.
 */
using System;
using System.Windows.Forms;

namespace ASCOM.MiroTo
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void SetPosValue(double tempvalue)
        {
            // Invoke blocks the timer thread until the window's thread has set the text, so
            // updates never overlap.
            this.Invoke(new Action(() => { this.txtpositiontarget.Text = tempvalue.ToString(); }));
        }
        private void SetMechanicalPosValue(double tempvalue)
        {
            this.Invoke(new Action(() => { this.txtpositionmechanical.Text = tempvalue.ToString(); }));
        }
        private void OnLoad(object sender, EventArgs e)
        {
            // Timer is stopped on FormClosed; until then it fires every 250 ms, whether or not a
            // move is running.
            var timer = new System.Timers.Timer(250);
            timer.Elapsed += (s, a) =>
            {
                SetPosValue(Rotator.rotatorPosition);
                SetMechanicalPosValue(Rotator.mechanicalPosition);
            };
            this.FormClosed += (s, a) => timer.Stop();
            timer.Start();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The next Position or MechanicalPosition read turns the rotator back to 0.
            Rotator.GoZero = true;
        }
    }
}
