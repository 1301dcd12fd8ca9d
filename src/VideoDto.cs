/*
 * Declares VideoDto, an empty internal class with no members.
 */
namespace Panda.Monitor.ApplicationCore
{
    class VideoDto
    {
    }
}
