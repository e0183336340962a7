#nullable disable
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Converters;

/// <summary>
/// Represents a converter that converts a <see cref="MessageBoxResult"/> to its equivalent UI text.
/// </summary>
public class UserPromptUIButtonTextConverter : IValueConverter {
  /// <summary>
  /// Converts a value.
  /// </summary>
  /// <param name="value">The value produced by the binding source.</param>
  /// <param name="targetType">The type of the binding target property.</param>
  /// <param name="parameter">The converter parameter to use.</param>
  /// <param name="culture">The culture to use in the converter.</param>
  /// <returns>
  /// A converted value. If the method returns <see langword="null"/>, the valid null value is used.
  /// </returns>
  public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
    // Each input is reduced to a MessageBoxResult: a result itself, a Button through its attached
    // result, or text that parses as a result name.
    MessageBoxResult result;

    if (value is MessageBoxResult messageBoxResult) {
      result = messageBoxResult;
    }
    else if (value is Button button) {
      result = UserPromptControl.GetButtonResult(button);
    }
    else {
      // Text that is not a result name is returned unchanged, so custom button text passes
      // straight through; a null value returns null.
      string? valueString = value?.ToString();
      if (!Enum.TryParse(valueString, out result))
        return valueString;
    }

    return result.ToUIButtonText();
  }

  /// <summary>
  /// Converts a value back.
  /// </summary>
  /// <param name="value">The value that is produced by the binding target.</param>
  /// <param name="targetType">The type to convert to.</param>
  /// <param name="parameter">The converter parameter to use.</param>
  /// <param name="culture">The culture to use in the converter.</param>
  /// <returns>A converted value. If the method returns <see langword="null"/>, the valid null value is used.</returns>
  public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
    // Converting back is not supported, so the binding receives an error notification instead of
    // an exception being thrown.
    return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
  }
}
