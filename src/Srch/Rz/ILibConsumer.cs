/*
 * Exposes an RzLibConsumer instance and accepts a TextWriter through Attach.
 */
using System.IO;


namespace Briraria.Delo.Srch.Rz
{
    public interface ILibConsumer
    {
        RzLibConsumer Consumer{get;}
        void Attach(TextWriter tw);
    }
}
