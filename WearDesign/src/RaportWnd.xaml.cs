/*
 * A dialog that edits report settings for one image path through an IReport: a report rate picked
 * from presets or typed, a horizontal or vertical direction, and a scale. The two-argument
 * constructor stores the path and reporter and then loads the current values into the controls.
 * Every handler returns early while either field is null, which covers events raised during
 * InitializeComponent and any use of the parameterless constructor. Edits go to the reporter as
 * the user types or clicks, not on OK, so Cancel only sets DialogResult to false and undoes
 * nothing. OK closes with true unless the scale text parses to zero.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WearDesign
{
    /// <summary>
    /// RaportWnd.xaml etkileşim mantığı
    /// </summary>
    public partial class RaportWnd : Window
    {
        
        /// <summary>
        /// Both fields stay null when the parameterless constructor is used, and the handlers test
        /// them before touching the reporter.
        /// </summary>
        string _imgPath = null;
        IReport _reporter = null;

        public RaportWnd()
        {
            InitializeComponent();
         
        }

        public RaportWnd(string imgPath, IReport reporter) : this()
        {
            
            // This check runs after InitializeComponent has completed through this(), so the
            // controls already exist when SetSoterControls fills them.
            if (imgPath == null || reporter == null)
                throw new Exception(this.ToString() + " constructor param null!");
            _imgPath = imgPath;
            _reporter = reporter;
            // This is the only call, so a window built with the parameterless constructor keeps
            // its XAML defaults.
            SetSoterControls();
        }

        private void SetSoterControls() 
        {
            if (_imgPath == null || _reporter == null)
                return;


            // Assigning IsChecked raises the radio buttons' Checked handlers, which write the same
            // direction back to the reporter because both fields are already set.
            rbHorizontal.IsChecked = !_reporter.IsReportVertical(_imgPath);

            float raport = _reporter.GetReport(_imgPath);
            float scale = _reporter.GetScale(_imgPath);

            
            txtScaleMNP.Text = scale.ToString();
            
            // Maps the stored rate to a preset index by exact float equality, with 0 standing for
            // 1/1. Any other value selects index 6 and puts the number in the text box in
            // current-culture format, so 0.4 lands on index 6. Setting SelectedIndex also raises
            // comboReport_SelectionChanged.
            if (raport == 0)
                comboReport.SelectedIndex = 0;
            else if (raport == 0.5)
                comboReport.SelectedIndex = 1;
            else if (raport == (float)1 / (float)3)
                comboReport.SelectedIndex = 2;
            else if (raport == 0.25)
                comboReport.SelectedIndex = 3;
            else if (raport == (float)2 / (float)3)
                comboReport.SelectedIndex = 4;
            else if (raport == (float)3 / (float)4)
                comboReport.SelectedIndex = 5;
            else 
            {
                comboReport.SelectedIndex = 6;
                txtReportRate.Text = raport.ToString();
            }


            if (_reporter.IsReportVertical(_imgPath))
            {
                rbVertical.IsChecked = true;
            }
            else
            {
                rbHorizontal.IsChecked = true;
            }
        }

        private void txtReportRate_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                KeyConverter converter = new KeyConverter();
                char c1 = converter.ConvertToString(e.Key)[0];

                // Only digit keys on either row pass, plus one comma or numpad decimal key. Once
                // the text holds a comma, further comma keys are swallowed by setting Handled, so
                // after 0,5 another comma does nothing.
                bool isNumber = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
                bool isPunctuation = (e.Key == Key.OemComma || e.Key == Key.Decimal) && !txtReportRate.Text.Contains(',');

                if (isNumber || isPunctuation)
                    e.Handled = false;
                else
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! n" + ex.ToString());
            }
        }

        private void txtReportRate_KeyUp(object sender, KeyEventArgs e)
        {
            if(_reporter == null)
                return;

            try
            {
                float val = 0;
                // Runs after every key release. A parsed value from 0 to 1 is stored as is.
                // Outside that range the reporter and the box are both reset to 0, so typing 2
                // gives 0. Text that does not parse, such as an empty box, is replaced with the
                // stored rate.
                if (float.TryParse(txtReportRate.Text, out val))
                {

                    if (val <= 1 && val >= 0)
                    {
                        _reporter.SetReport(_imgPath, val);
                    }
                    else
                    {
                        _reporter.SetReport(_imgPath, 0);
                        txtReportRate.Text = "0";
                    }
                }
                else 
                {
                    txtReportRate.Text = _reporter.GetReport(_imgPath).ToString();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! n" + ex.ToString());
            }
        }

        private void comboReport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Also reached when SetSoterControls sets SelectedIndex, and by then both fields
                // are set, so loading a preset writes it straight back to the reporter.
                if (_reporter == null || _imgPath == null)
				    return;

                ComboBoxItem selItem = (ComboBoxItem)comboReport.SelectedItem;
                if (selItem == null)
                    return;
                // Items are matched on their display text. Each preset writes both the text box,
                // with a comma decimal separator, and the reporter. An item matching none of these
                // strings changes nothing, so the typed rate stays in effect.
                if (selItem.Content.ToString() == "1/1")
                {
                    txtReportRate.Text = "0";
                    _reporter.SetReport(_imgPath, 0);
                }
                else if (selItem.Content.ToString() == "1/2")
                {
                    txtReportRate.Text = "0,5";
                    _reporter.SetReport(_imgPath, 0.5f);
                }
                else if (selItem.Content.ToString() == "1/3")
                {
                    txtReportRate.Text = "0,3334";
                    _reporter.SetReport(_imgPath, 0.3333f);
                }
                else if (selItem.Content.ToString() == "1/4")
                {
                    txtReportRate.Text = "0,25";
                    _reporter.SetReport(_imgPath, 0.25f);
                }
                else if (selItem.Content.ToString() == "2/3")
                {
                    txtReportRate.Text = "0,6667";
                    _reporter.SetReport(_imgPath, 0.6667f);
                }
                else if (selItem.Content.ToString() == "3/4")
                {
                    txtReportRate.Text = "0,75";
                    _reporter.SetReport(_imgPath, 0.75f);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! n" + ex.ToString());
            }
        }

        private void rbHorizontal_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_reporter == null || _imgPath == null)
                    return;
                // Each radio button writes only its own direction, and unchecking is not handled,
                // because checking the other button raises that button's own Checked event.
                _reporter.SetReportVertical(_imgPath, false);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! \n" + ex.ToString());
            }
        }

        private void rbVertical_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_reporter == null || _imgPath == null)
                    return;

                _reporter.SetReportVertical(_imgPath, true);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! \n" + ex.ToString());
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            
            // Zero is the only value refused here. Any nonzero scale typed has already reached the
            // reporter through txtScaleMNP_KeyUp.
            float scaleVal = float.Parse(txtScaleMNP.Text);
            if (scaleVal == 0)
            {
                MessageBox.Show("Scale değeri 0,1 ile 5,0 arasında olmalı.", "HATA", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {

            // Only reports false to the caller, and reporter values written while editing stay in
            // place.
            DialogResult = false;
            this.Close();
        }

        public interface IRenderer 
        {
            void Render();
        }

        private void txtReportRate_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void txtScaleMNP_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                KeyConverter converter = new KeyConverter();
                char c1 = converter.ConvertToString(e.Key)[0];

                bool isNumber = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
                // Uses the same key filter as txtReportRate_KeyDown, applied to the scale box.
                bool isPunctuation = (e.Key == Key.OemComma || e.Key == Key.Decimal) && !txtScaleMNP.Text.Contains(',');

                if (isNumber || isPunctuation)
                    e.Handled = false;
                else
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! n" + ex.ToString());
            }
        }

        private void txtScaleMNP_KeyUp(object sender, KeyEventArgs e)
        {
            if (_reporter == null)
                return;

            try
            {
                float val = 1;
                if (float.TryParse(txtScaleMNP.Text, out val))
                {

                    // Values from 0 to 5 are accepted, but 0 is not sent, so a box holding 0 keeps
                    // the previous scale. A value above 5 or below 0 resets the reporter and the
                    // box to 1, so typing 7 gives 1. Unparsable text is replaced with the stored
                    // scale.
                    if (val <= 5 && val >= 0)
                    {
                        if(val != 0)
                            _reporter.SetScale(_imgPath, val);
                    }
                    else
                    {
                        _reporter.SetScale(_imgPath, 1);
                        txtScaleMNP.Text = "1";
                    }
                }
                else
                {
                    txtScaleMNP.Text = _reporter.GetScale(_imgPath).ToString();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Internal Error ! n" + ex.ToString());
            }
        }
    }
}
