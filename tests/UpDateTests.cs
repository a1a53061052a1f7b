/*
 * The tests drive the firmware window in process, through its own controls. Show builds and shows
 * the form, optionally swapping in record text first. One test picks COM1, clicks Update and pumps
 * messages until the status reads completed, then checks hex against COM1.bin, which the board on
 * COM1 writes. The other two check where parsed records land in hex and that Reset refills the
 * port list.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorsaVo;
using Xunit;

namespace LorsaVo.Tests
{
    public class UpDateTests
    {
        /// <summary>
        /// Creates and shows the window as Program does; allcode, when given, replaces the
        /// shipped firmware text before the window loads.
        /// </summary>
        private static UpDate Show(string allcode)
        {
            UpDate form = new UpDate();
            if (allcode != null)
            {
                // The field must be set before Show, because Show raises Load.
                typeof(UpDate).GetField("allcode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, allcode);
            }
            form.Show();
            return form;
        }

        [Fact]
        public void Update_sends_the_shipped_image_to_the_board_and_the_tool_strip_button_enables_Update_again()
        {
            // This removes any file left from an earlier run, so that only this run's output can
            // pass the last comparison.
            File.Delete("COM1.bin");
            using (UpDate form = Show(null))
            {
                Control state = form.Controls["txt_state"];
                Control update = form.Controls["btn_update"];
                Assert.Equal("000/246", state.Text);
                Assert.False(form.Controls["progressBar1"].Visible);

                ((ComboBox)form.Controls["comb_port"]).SelectedItem = "COM1";
                ((Button)update).PerformClick();
                // The loop waits at most three minutes. DoEvents lets the form's timer and queued
                // messages run on this thread while it waits.
                DateTime end = DateTime.Now.AddMinutes(3);
                while (state.Text != "Completed！" && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                Assert.Equal("Completed！", state.Text);
                Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, form.hex.Take(4));
                Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, form.hex.Skip(65536).Take(4));
                Assert.Equal(form.hex, File.ReadAllBytes("COM1.bin"));

                Assert.False(update.Enabled);
                ((ToolStrip)form.Controls["toolStrip1"]).Items["toolStripButton1"].PerformClick();
                Assert.True(update.Enabled);
            }
        }

        [Fact]
        public void Load_maps_segments_reads_lower_case_and_skips_other_records_and_all_after_the_end()
        {
            // The test expects the bytes at 0x2800 under segment 0 to land at hex[0] and segment
            // 1's bytes to land at 55296. The type 05 record and the record after the end record
            // are ignored.
            string allcode =
                ":020000040000FA\n" +
                ":02280000ab1219\n" +
                ":0400000500002800CF\n" +
                ":020000040001F9\n" +
                ":02000000CDEF42\n" +
                ":00000001FF\n" +
                ":010010007778\n";
            using (UpDate form = Show(allcode))
            {
                Assert.Equal(new byte[] { 0xAB, 0x12 }, form.hex.Take(2));
                Assert.Equal(new byte[] { 0xCD, 0xEF }, form.hex.Skip(55296).Take(2));
                Assert.Equal(0, form.hex[55296 + 0x10]);
            }
        }

        [Fact]
        public void Reset_lists_the_ports_again()
        {
            using (UpDate form = Show(null))
            {
                ComboBox ports = (ComboBox)form.Controls["comb_port"];
                // Clearing the list first means the assert can pass only if Reset lists the ports
                // again.
                ports.Items.Clear();
                ((Button)form.Controls["btn_reset"]).PerformClick();
                Assert.Equal(new object[] { "COM1", "COM2" }, ports.Items.Cast<object>());
            }
        }
    }
}
