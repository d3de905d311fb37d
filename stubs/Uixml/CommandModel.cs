// Stand-in for the command-definition library's base view model of one command.
using System.ComponentModel;

namespace NationalInstruments.Internal.Uixml.ObjectModel
{
    public class CommandModel : INotifyPropertyChanged
    {
        public CommandModel(CommandDefinition commandDefinition)
        {
            CommandDefinition = commandDefinition;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CommandDefinition CommandDefinition { get; private set; }

        public string Caption
        {
            get { return CommandDefinition.Caption; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
