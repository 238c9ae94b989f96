/*
 * Shows the materials summary in a grid. The user can switch between two lists passed in by the
 * caller, one as given and one converted to base units. The converted list can be sorted by
 * double-clicking a column header and exported to an .xlsx file. It is the list bound at start,
 * the only one that sorting reorders and the only one exported, whatever the checkbox shows. Each
 * sortable column keeps its own direction flag, which flips after every sort.
 */
using ApiNexoDodatki;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.DataValidation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Logika interakcji dla klasy ZestawienieWindow.xaml
    /// </summary>
    public partial class ZestawienieWindow : Window
    {
        /// <summary>
        /// Rows as supplied by the caller; shown when the base-unit checkbox is cleared and never
        /// reordered here.
        /// </summary>
        public List<DgvRowAsortyment> list = new List<DgvRowAsortyment>();
        /// <summary>
        /// Rows converted to base units; sorting replaces this field with a new, reordered list.
        /// </summary>
        public List<DgvRowAsortyment> listWPodstawowejJm = new List<DgvRowAsortyment>();

        /// <summary>
        /// Direction of the next sort for each column: true sorts ascending and then the flag
        /// flips, so the first double-click on a header sorts ascending and the second descending.
        /// </summary>
        private bool SymbolAsc = true;
        private bool NazwaAsc = true;
        private bool IloscZamAsc = true;
        private bool IloscZamJmAsc = true;
        private bool IloscNaStanieAsc = true;
        private bool IloscBrakujacaAsc = true;
        public ZestawienieWindow(List<DgvRowAsortyment> list,List<DgvRowAsortyment> listPrzeliczona)
        {
            InitializeComponent();
            this.list = list;
            this.listWPodstawowejJm = listPrzeliczona;
            // Clearing ItemsSource first makes the grid drop its old rows before the new list is
            // bound.
            dgv.ItemsSource = null;
            dgv.ItemsSource = listWPodstawowejJm;
            // Marks the checkbox to agree with the converted list that is already bound.
            checkBoxZbijajDoPodstJm.IsChecked = true;
        }

       

        private void labelEksportuj_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ExcelPackage excelPackage = new ExcelPackage();
                excelPackage.Workbook.Worksheets.Add("Raport");
                // The sheet just added is taken by index 1, relying on the library's 1-based
                // worksheet numbering.
                ExcelWorksheet worksheet1 = excelPackage.Workbook.Worksheets[1];

                // Row 1 holds the headers; data starts at row 2.
                worksheet1.Cells[1, 1].Value = "Lp.";
                worksheet1.Cells[1, 2].Value = "Symbol";
                worksheet1.Cells[1, 3].Value = "Nazwa";
                worksheet1.Cells[1, 4].Value = "Ilość zamówiona";
                worksheet1.Cells[1, 5].Value = "J.m.";
                worksheet1.Cells[1, 6].Value = "Ilość dostępna";
                worksheet1.Cells[1, 7].Value = "Ilość pozostała";

                

                // Item i goes to Excel row i + 2 with Lp. i + 1, so the first item (i = 0) lands
                // in row 2 numbered "1". Lp. is written as text and the quantities as their own
                // values. The converted list is written in its current sort order.
                for (int i = 0; i < listWPodstawowejJm.Count; i++)
                {
                    worksheet1.Cells[i+2, 1].Value = (i+1).ToString();
                    worksheet1.Cells[i+2, 2].Value = listWPodstawowejJm[i].Symbol;
                    worksheet1.Cells[i+2, 3].Value = listWPodstawowejJm[i].Nazwa;
                    worksheet1.Cells[i+2, 4].Value = listWPodstawowejJm[i].IloscZamowiona;
                    worksheet1.Cells[i+2, 5].Value = listWPodstawowejJm[i].IloscZamowionaJm;
                    worksheet1.Cells[i+2, 6].Value = listWPodstawowejJm[i].IloscNaStanie;
                    worksheet1.Cells[i+2, 7].Value = listWPodstawowejJm[i].IloscBrakujaca;
                }

               


                var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = "Excel|*.xlsx";
                saveFileDialog.Title = "Zapisz zestawienie";
                saveFileDialog.FileName = "Zestawienie asortymentu ZM";
                // The workbook is built before the dialog opens; if the user cancels, nothing is
                // written and no message is shown.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    excelPackage.SaveAs(new FileInfo(saveFileDialog.FileName));
                    MessageBox.Show("Zestawienie zostało zapisane pomyślnie", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or saving, such as a file locked by another program,
                // is reported here instead of closing the window.
                MessageBox.Show(ex.Message, "Wystąpił błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Picks the column by comparing the header caption with fixed texts, so these must match
        /// the captions in the window's markup exactly; an unknown caption does nothing.
        /// </summary>
        private void DataGridColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridColumnHeader column = sender as DataGridColumnHeader;
            if (column != null)
            {
                try
                {
                    if (column.Content.ToString() == "Symbol")
                    {
                        if (SymbolAsc)
                        {
                            // OrderBy is stable, so rows with equal symbols keep their previous
                            // relative order.
                            listWPodstawowejJm = listWPodstawowejJm.OrderBy(x => x.Symbol).ToList();
                        }
                        else
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderByDescending(x => x.Symbol).ToList();
                        }
                        SymbolAsc = !SymbolAsc;
                        // The grid is rebound to the converted list even when the checkbox is
                        // cleared, so a sort always shows base-unit rows.
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = listWPodstawowejJm;
                    }
                    else if (column.Content.ToString() == "Nazwa")
                    {
                        if (NazwaAsc)
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderBy(x => x.Nazwa).ToList();
                        }
                        else
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderByDescending(x => x.Nazwa).ToList();
                        }
                        NazwaAsc = !NazwaAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = listWPodstawowejJm;
                    }
                    else if (column.Content.ToString() == "Ilość zamówiona")
                    {
                        if (IloscZamAsc)
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderBy(x => x.IloscZamowiona).ToList();
                        }
                        else
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderByDescending(x => x.IloscZamowiona).ToList();
                        }
                        IloscZamAsc = !IloscZamAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = listWPodstawowejJm;
                    }
                    else if (column.Content.ToString() == "J.m.")
                    {
                        if (IloscZamJmAsc)
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderBy(x => x.IloscZamowionaJm).ToList();
                        }
                        else
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderByDescending(x => x.IloscZamowionaJm).ToList();
                        }
                        IloscZamJmAsc = !IloscZamJmAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = listWPodstawowejJm;
                    }
                    else if (column.Content.ToString() == "Ilość dostępna")
                    {
                        if (IloscNaStanieAsc)
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderBy(x => x.IloscNaStanie).ToList();
                        }
                        else
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderByDescending(x => x.IloscNaStanie).ToList();
                        }
                        IloscNaStanieAsc = !IloscNaStanieAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = listWPodstawowejJm;
                    }
                    else if (column.Content.ToString() == "Ilość pozostała")
                    {
                        if (IloscBrakujacaAsc)
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderBy(x => x.IloscBrakujaca).ToList();
                        }
                        else
                        {
                            listWPodstawowejJm = listWPodstawowejJm.OrderByDescending(x => x.IloscBrakujaca).ToList();
                        }
                        IloscBrakujacaAsc = !IloscBrakujacaAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = listWPodstawowejJm;
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shows the converted rows in their current sort order.
        /// </summary>
        private void checkBoxZbijajDoPodstJm_Checked(object sender, RoutedEventArgs e)
        {
            dgv.ItemsSource = null;
            dgv.ItemsSource = listWPodstawowejJm;
        }

        /// <summary>
        /// Shows the rows as supplied, in their original order.
        /// </summary>
        private void checkBoxRozbijZbijajDoPodstJm_Unchecked(object sender, RoutedEventArgs e)
        {
            dgv.ItemsSource = null;
            dgv.ItemsSource = list;
        }
    }
}
