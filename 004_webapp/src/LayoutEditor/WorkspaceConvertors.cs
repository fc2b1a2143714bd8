namespace LayoutEditor
{
  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;
  using NovaPDFComponent.LayoutComponentNamespace;

  /// <summary>
  /// What a transform binding places: the object, its border or its visual controls, with the transforms to update.
  /// </summary>
  public class ConvertorParameter
  {
    public UserControlType Target { get; set; }

    public TransformGroupData TransformGroupData { get; set; }
  }

  /// <summary>
  /// Builds the render transform of a layout object, its border or its visual controls from the layout values
  /// (in the order of Workspace.CreateBinding).
  /// </summary>
  public class TransformConvertor : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      ConvertorParameter result = TransformGroupComponents.GenerateTransform(values, parameter as ConvertorParameter) as ConvertorParameter;
      return result == null ? Binding.DoNothing : result.TransformGroupData.TransformGroupView;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }
  }

  /// <summary>
  /// Gives the width (or height) on the page of a border or of the visual controls, from the size of the object
  /// (in the order of Workspace.CreateWidthBinding: size, page size, border width, form size, stretching, stretching
  /// values, initial bounding size, and for a border its position).
  /// </summary>
  public class SizeConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (Array.IndexOf(values, DependencyProperty.UnsetValue) >= 0)
      {
        return Binding.DoNothing;
      }

      double size = (double)values[0] * (double)values[1];
      if ((bool)values[4])
      {
        size *= (double)values[5] * (double)values[6];
      }

      if ((UserControlType)parameter == UserControlType.Border && values.Length > 8)
      {
        size += TransformGroupComponents.GetBorderGrowth((double)values[2], values[8] as ComboData);
      }

      return size;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }
  }

  /// <summary>
  /// The transforms of the layout objects.
  /// </summary>
  public static class TransformGroupComponents
  {
    /// <summary>
    /// Sets the resize, rotate and translate transforms of the parameter's group from the layout values: the object is
    /// scaled to its size (a border or the visual controls already have it), rotated around its centre and moved so
    /// that its centre lies where its anchors put it.
    /// </summary>
    /// <param name="data">The layout values, in the order of Workspace.CreateBinding</param>
    /// <param name="parameter">The target and its transforms</param>
    /// <returns>The parameter, with its transforms set; null if a value is missing</returns>
    public static object GenerateTransform(object[] data, ConvertorParameter parameter)
    {
      if (parameter == null || data.Length < 43 || Array.IndexOf(data, DependencyProperty.UnsetValue) >= 0 || Array.IndexOf(data, null) >= 0)
      {
        return null;
      }

      if (parameter.TransformGroupData == null)
      {
        parameter.TransformGroupData = new TransformGroupData();
      }

      double width = (double)data[1];
      double height = (double)data[2];
      double pageWidth = (double)data[5];
      double pageHeight = (double)data[6];
      double stretchX = (bool)data[38] ? (double)data[39] * (double)data[41] : 1;
      double stretchY = (bool)data[38] ? (double)data[40] * (double)data[42] : 1;

      // size of the target on the page
      double targetWidth = width * pageWidth * stretchX;
      double targetHeight = height * pageHeight * stretchY;
      if (parameter.Target == UserControlType.Border)
      {
        double growth = GetBorderGrowth((double)data[35], data[34] as ComboData);
        targetWidth += growth;
        targetHeight += growth;
      }

      TransformGroupData transforms = parameter.TransformGroupData;
      bool isObject = parameter.Target == UserControlType.Object;
      transforms.ResizeTransformView.ScaleX = isObject && (double)data[3] > 0 ? width * stretchX / (double)data[3] : 1;
      transforms.ResizeTransformView.ScaleY = isObject && (double)data[4] > 0 ? height * stretchY / (double)data[4] : 1;

      // the layout turns counterclockwise, the page's y axis goes down
      transforms.RotateTransformView.Angle = -(double)data[0];
      transforms.RotateTransformView.CenterX = targetWidth / 2;
      transforms.RotateTransformView.CenterY = targetHeight / 2;

      Point center = GetObjectCenter(data, pageWidth, pageHeight);
      transforms.TranslateTransformView.X = center.X - targetWidth / 2;
      transforms.TranslateTransformView.Y = pageHeight - center.Y - targetHeight / 2;

      return parameter;
    }

    /// <summary>
    /// How much a border adds to the size of its object: around the object (position 0) it adds its width on both
    /// sides, inside it adds nothing.
    /// </summary>
    /// <param name="borderWidth">The border width, in thousandths of a millimeter</param>
    /// <param name="borderPosition">The border position</param>
    public static double GetBorderGrowth(double borderWidth, ComboData borderPosition)
    {
      return borderPosition != null && borderPosition.Index == 0 ? 2 * Convertors.MillimetersToDIP(borderWidth / 1000) : 0;
    }

    /// <summary>
    /// The centre of the object on the page, measured from its bottom left corner (as Utils.GetObjectPosition)
    /// </summary>
    private static Point GetObjectCenter(object[] data, double pageWidth, double pageHeight)
    {
      MeasurementUnit unit = (MeasurementUnit)((ComboData)data[9]).Index;
      double formWidth = (double)data[7];
      double formHeight = (double)data[8];
      double objectWidth = (double)data[29] / pageWidth * ((bool)data[38] ? (double)data[39] * (double)data[41] : 1);
      double objectHeight = (double)data[30] / pageHeight * ((bool)data[38] ? (double)data[40] * (double)data[42] : 1);
      double left = Convertors.GetAnchorValue((bool)data[11], (double)data[12], formWidth, unit);
      double right = Convertors.GetAnchorValue((bool)data[14], (double)data[15], formWidth, unit);
      double top = Convertors.GetAnchorValue((bool)data[17], (double)data[18], formHeight, unit);
      double bottom = Convertors.GetAnchorValue((bool)data[20], (double)data[21], formHeight, unit);
      bool useLeft = (bool)data[10];
      bool useRight = (bool)data[13];
      bool useTop = (bool)data[16];
      bool useBottom = (bool)data[19];

      double x = 0;
      if (useLeft && (!useRight || (HorizontalAnchorType)data[31] != HorizontalAnchorType.Right))
      {
        x = objectWidth / 2 + left;
      }
      else if (useRight)
      {
        x = 1 - objectWidth / 2 - right;
      }

      double y = 0;
      if (useTop && (!useBottom || (VerticalAnchorType)data[32] != VerticalAnchorType.Bottom))
      {
        y = 1 - objectHeight / 2 - top;
      }
      else if (useBottom)
      {
        y = objectHeight / 2 + bottom;
      }

      if ((bool)data[22])
      {
        y = 0.5 + Convertors.GetAnchorValue((bool)data[23], (double)data[24], formHeight, unit);
      }

      if ((bool)data[25])
      {
        x = 0.5 + Convertors.GetAnchorValue((bool)data[26], (double)data[27], formWidth, unit);
      }

      return new Point(x * pageWidth, y * pageHeight);
    }
  }

  /// <summary>
  /// A size change animated by the workspace's timer: from FromValue to ToValue in Duration milliseconds, one step
  /// every Period milliseconds.
  /// </summary>
  public class AnimationData
  {
    public double FromValue { get; set; }

    public double ToValue { get; set; }

    public int Period { get; set; }

    public int Duration { get; set; }

    /// <summary>
    /// The number of steps made
    /// </summary>
    public int CallIndex { get; set; }

    /// <summary>
    /// 0 for the width, 1 for the height
    /// </summary>
    public int PropertyToModify { get; set; }

    /// <summary>
    /// The value at the current step
    /// </summary>
    public double GetNextValue()
    {
      if (this.Duration <= 0 || this.CallIndex * this.Period >= this.Duration)
      {
        return this.ToValue;
      }

      return this.FromValue + ((this.ToValue - this.FromValue) * this.CallIndex * this.Period / this.Duration);
    }
  }
}
