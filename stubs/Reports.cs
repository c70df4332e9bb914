// Stand-in for the crash reporter (Reports): a breadcrumb is written through Debug.Log.
using UnityEngine;

namespace Reports
{
    public static class BreadCrumbsReport
    {
        public static void Log(string crumb)
        {
            Debug.Log("BreadCrumb: " + crumb);
        }
    }
}
