using System;
using System.Collections.Generic;
using System.Linq;
using HandyControl.Controls;
using HandyControl.Data;
using System.Windows;
using System.Windows.Controls;
using ValbeRio.Properties;
using System.Text.Json;
using System.Windows.Input;
using System.Text.Json.Serialization;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;

namespace ValbeRio.POSales;

public partial class ColumnVisibilitySettings : Window
{
    /// <summary>
    /// The keys are display names. They must match the ones written in Save_Click and the ones
    /// callers pass to IsColumnVisible.
    /// </summary>
    private Dictionary<string, bool> columnSettings;

    public ColumnVisibilitySettings()
    {
        InitializeComponent();
        LoadSettings();
    }

    /// <summary>
    /// Runs once, at construction. A column missing from the stored JSON shows as checked.
    /// </summary>
    private void LoadSettings()
    {
        // Load the current settings from the static method.
        columnSettings = GetAllColumnVisibility();

        // Set the checkboxes based on the loaded settings.
        chkSN.IsChecked = GetColumnVisibility("SN");
        chkCode.IsChecked = GetColumnVisibility("Code");
        chkUPC.IsChecked = GetColumnVisibility("UPC");
        chkDescription.IsChecked = GetColumnVisibility("Description");
        chkSize.IsChecked = GetColumnVisibility("Size");
        chkAttribute.IsChecked = GetColumnVisibility("Attribute");
        chkQty.IsChecked = GetColumnVisibility("Quantity");
        chkUPrice.IsChecked = GetColumnVisibility("Unit Price");
        chkDiscount.IsChecked = GetColumnVisibility("Discount");
        chkTax.IsChecked = GetColumnVisibility("Tax");
        chkNetPrice.IsChecked = GetColumnVisibility("Net Price");
    }

    /// <summary>
    /// Gets the visibility state for a specific column.
    /// </summary>
    /// <param name="columnName">The name of the column.</param>
    /// <returns>True if the column should be visible, false otherwise.</returns>
    private bool GetColumnVisibility(string columnName)
    {
        if (columnSettings.TryGetValue(columnName, out bool isVisible))
        {
            return isVisible;
        }
        // Default to visible if the setting is not found.
        return true;
    }

    /// <summary>
    /// Retrieves all column visibility settings from the application's settings.
    /// </summary>
    /// <returns>A dictionary where the key is the column name and the value is its visibility state.</returns>
    public static Dictionary<string, bool> GetAllColumnVisibility()
    {
        try
        {
            // Stored as one JSON object of column name to bool, e.g. {"SN":true,"Tax":false}.
            var settingsJson = Settings.Default.ColumnVisibility;
            if (!string.IsNullOrWhiteSpace(settingsJson))
            {
                // A JSON literal null deserializes to null, hence the fallback. Malformed JSON
                // throws and ends in the empty dictionary below, which shows every column.
                return JsonSerializer.Deserialize<Dictionary<string, bool>>(settingsJson) ?? new Dictionary<string, bool>();
            }
        }
        catch (Exception ex)
        {
            // Handle potential deserialization errors
            System.Diagnostics.Debug.WriteLine($"Error reading settings: {ex.Message}");
        }
        return new Dictionary<string, bool>();
    }


    /// <summary>
    /// All eleven keys are rewritten on every save, replacing the stored JSON. Keys not listed here
    /// are dropped.
    /// </summary>
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // An indeterminate checkbox has a null IsChecked and is saved as hidden.
        try
        {
            // Create a dictionary from the checkbox states
            var updatedSettings = new Dictionary<string, bool>
            {
                { "SN", chkSN.IsChecked.GetValueOrDefault() },
                { "Code", chkCode.IsChecked.GetValueOrDefault() },
                { "UPC", chkUPC.IsChecked.GetValueOrDefault() },
                { "Description", chkDescription.IsChecked.GetValueOrDefault() },
                { "Size", chkSize.IsChecked.GetValueOrDefault() },
                { "Attribute", chkAttribute.IsChecked.GetValueOrDefault() },
                { "Quantity", chkQty.IsChecked.GetValueOrDefault() },
                { "Unit Price", chkUPrice.IsChecked.GetValueOrDefault() },
                { "Discount", chkDiscount.IsChecked.GetValueOrDefault() },
                { "Tax", chkTax.IsChecked.GetValueOrDefault() },
                { "Net Price", chkNetPrice.IsChecked.GetValueOrDefault() }
            };

            // Serialize the dictionary to a JSON string and save it in settings
            Settings.Default.ColumnVisibility = JsonSerializer.Serialize(updatedSettings);
            Settings.Default.Save();

            // This window must be opened with ShowDialog. Otherwise setting DialogResult throws
            // after the settings are already saved, and the catch reports an error.
            DialogResult = true;
            Close();

            // Success notification
            Growl.Success(new GrowlInfo
            {
                Message = "Column visibility settings saved successfully!",
                WaitTime = 3
            });
        }
        catch (Exception ex)
        {
            // User-friendly error message
            MessageBox.Show("Error saving settings: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        // Select all checkboxes
        foreach (var checkbox in ColumnCheckBoxPanel.Children.OfType<CheckBox>())
        {
            checkbox.IsChecked = true;
        }
    }

    private void DeselectAll_Click(object sender, RoutedEventArgs e)
    {
        // Deselect all checkboxes
        foreach (var checkbox in ColumnCheckBoxPanel.Children.OfType<CheckBox>())
        {
            checkbox.IsChecked = false;
        }
    }

    /// <summary>
    /// Checks if a column should be visible based on saved settings.
    /// </summary>
    /// <param name="columnName">The name of the column to check.</param>
    /// <returns>True if the column is visible, false otherwise.</returns>
    public static bool IsColumnVisible(string columnName)
    {
        // The JSON is parsed again on each call, so checking many columns parses it many times. A
        // missing key, empty setting or parse error all mean visible.
        try
        {
            string settingsJson = Settings.Default.ColumnVisibility;
            if (!string.IsNullOrEmpty(settingsJson))
            {
                var columnSettings = JsonSerializer.Deserialize<Dictionary<string, bool>>(settingsJson) ?? new Dictionary<string, bool>();
                if (columnSettings != null && columnSettings.ContainsKey(columnName))
                {
                    return columnSettings[columnName];
                }
            }
        }
        catch (Exception ex)
        {
            // Handle potential deserialization errors
            System.Diagnostics.Debug.WriteLine($"Error reading settings: {ex.Message}");
        }
        return true; // Default to visible if something goes wrong
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove only works while the left button is pressed and throws otherwise, so other
        // buttons are ignored here.
        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }
}
