// Stand-in for Ixtelin.WPF.Library's ISettings: named settings that can be read, written and saved.
namespace Ixtelin.WPF.Library.MVVM
{
    public interface ISettings
    {
        object this[string propertyName] { get; set; }

        void Save();
    }
}
