/*
 * Window with two buttons that run the table check and the table repair and list each result row
 * in a list control. Repair also writes every row to a new CSV file in the shared documents
 * folder. A connection failure shows a fixed German message, and any other exception shows its own
 * message.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MySqlConnector;

namespace DatabaseRepair
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private async void Button_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Because this await runs from a UI event, the code after it resumes on the UI
                // thread, where the Invoke call runs its body directly.
                var answers = await DbConnector.CheckTables();
                CheckBox.Dispatcher.Invoke(() =>
                {
                    foreach (var answer in answers)
                    {
                        CheckBox.Items.Add(answer.ToString());
                    }
                });
            }
            catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.UnableToConnectToHost)
            {
                // This branch runs only when the host cannot be reached. All other MySQL errors
                // fall through to the general handler below.
                MessageBox.Show("Verbindung fehlgeschlagen, Datenbank nicht gestartet");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void RepairButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var answers = await DbConnector.RepairTables();
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                RepairBox.Dispatcher.Invoke(() =>
                {
                    // The name carries a timestamp down to milliseconds, so each click normally
                    // creates a new file even though append mode is on. The file is written inside
                    // Invoke, so an I/O error is caught by the general handler after earlier rows
                    // may already be listed.
                    using (StreamWriter sw = new StreamWriter(path + "\\DatabaseRepair" + DateTime.Now.ToString("ddMMyyyy_HHmmssfff") + ".csv", true))
                    {
                        sw.WriteLine("Table, Operation, MessageType, MessageText");
                        foreach (var answer in answers)
                        {
                            RepairBox.Items.Add(answer.ToString());
                            sw.WriteLine(answer.ToCsv());
                        }
                    }
                });
                
                
            }
            catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.UnableToConnectToHost)
            {
                MessageBox.Show("Verbindung fehlgeschlagen, Datenbank nicht gestartet");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
