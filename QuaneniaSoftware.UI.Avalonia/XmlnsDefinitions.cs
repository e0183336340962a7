using Avalonia.Metadata;

[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/avaloniaui", "QuaneniaSoftware.UI.Avalonia.Controls")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/avaloniaui", "QuaneniaSoftware.UI.Avalonia.Themes")]
