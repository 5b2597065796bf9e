/*
 * Contract for asynchronously preparing answer data for a given method string.
 */
using System.Threading.Tasks;

namespace Briraria.Delo.Srch;

public interface IPrepareData
{
    Task PrepareAnswerData(string method);
}
