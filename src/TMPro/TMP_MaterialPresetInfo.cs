using UnityEngine;

#pragma warning disable 0168 // Disabled warning for variable declared but not assigned.
#pragma warning disable 0219 // Disabled warning for variable assigned but not used.


namespace TMPro
{
}
