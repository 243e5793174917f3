/*
 * Callback type that receives a list of Centre objects.
 */
using System.Collections.Generic;

namespace LanleLio
{
    public delegate void GetOnlineCentresDelegate(List<Centre> centres);
}
