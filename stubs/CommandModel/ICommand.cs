// Stand-in for the command-model library, which cannot be had here.
namespace Agilent.MassSpectrometry.CommandModel.Model
{
    public interface ICommand
    {
        string ObjectName { get; }

        string Name { get; }

        object[] Parameters { get; }

        object Execute();
    }
}
