// Stand-in for the command-model library, which cannot be had here.
using Agilent.MassSpectrometry.CommandModel.Model;

namespace Agilent.MassSpectrometry.CommandModel
{
    public interface ILogListener
    {
        void Log(ICommand command);
    }
}
