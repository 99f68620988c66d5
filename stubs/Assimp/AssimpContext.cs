// Stand-in for AssimpNet's AssimpContext: writes a scene in the formats that FileExporter names.
using System;

namespace Assimp
{
    public class AssimpContext
    {
        public bool ExportFile(Scene scene, string fileName, string exportFormatId, PostProcessSteps preProcessing)
        {
            throw new NotImplementedException();
        }
    }
}
