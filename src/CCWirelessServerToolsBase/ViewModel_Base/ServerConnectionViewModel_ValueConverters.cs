/*
 * Maps a ConnectionState to a status icon for WPF binding: red, yellow or green images loaded from
 * this assembly's resources.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
 
namespace CCWirelessServerToolsBase.Value_Converters
{
    [ValueConversion(typeof(ViewModel_Base.ConnectionState), typeof(BitmapImage))]
	public class ConnectionState2ImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing cast throws if value is not a ConnectionState; values outside the three
			// members fall through to NotImplementedException. A new BitmapImage is created on
			// each call.
			switch((ViewModel_Base.ConnectionState)value)
			{
				case ViewModel_Base.ConnectionState.Disconnected:
					return new BitmapImage(new Uri("/CCWirelessServerToolsBase;component/Resource Images/DisconnectedRed.png", UriKind.Relative));
				case ViewModel_Base.ConnectionState.Connecting:
					return new BitmapImage(new Uri("/CCWirelessServerToolsBase;component/Resource Images/ConnectingYellow.png", UriKind.Relative));
				case ViewModel_Base.ConnectionState.Connected:
					return new BitmapImage(new Uri("/CCWirelessServerToolsBase;component/Resource Images/ConnectedGreen.png", UriKind.Relative));
			}
			throw new NotImplementedException();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only: converting an image back to a state is not supported.
			throw new NotImplementedException();
		}
	}
}
