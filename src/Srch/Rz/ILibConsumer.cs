using System.IO;

using Briraria.Platform.Storage.Library.Services;
using Briraria.Platform.Storage.Library.Services.Impl;

namespace Briraria.Delo.Srch.Rz
{
    public interface ILibConsumer
    {
        RzLibConsumer Consumer{get;}
        void Attach(TextWriter tw);
    }
}
