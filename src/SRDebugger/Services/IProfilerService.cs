using SRDebugger.Internal;
using SRF;
using SRF.Service;

namespace SRDebugger.Services
{
}
