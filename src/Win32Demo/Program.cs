/*
 * Program entry: shows the loader dialog and, only if it closes with OK, runs a GameManager's
 * Initialize, Run and Release in that order. Any exception that escapes is shown in an error box,
 * in Japanese under the ja-JP culture and in English otherwise.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace Miko2.Win32Demo
{
	public class Program
	{
		/// <summary>
		/// Windows Forms dialogs require a single-threaded apartment.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
            try
            {
                if (DisplayLoader())
                {
					Game.GameManager manager = new Game.GameManager();
					manager.Initialize();
                        manager.Run();
					manager.Release();
					}
				}
				catch (Exception ex)
				{
				if (CultureInfo.CurrentCulture.Name == "ja-JP")
				{
					MessageBox.Show("エラーが発生しました。以下の内容をsupport@publisher.exampleにお知らせください。\n\n" + ex.ToString(), "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show("An error has occured. Please send the following information to support@publisher.example\n\n" + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
        }

        private static bool DisplayLoader()
		{
            // The using block disposes the form once the dialog has returned.
            using (LoaderForm loader = new LoaderForm())
            {
                if (loader.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
            }
            return true;
        }
		}
	}
