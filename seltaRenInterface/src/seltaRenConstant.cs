/*
 * Shared constants; DefaultTagLabel and LocalAccount hold the same string, and const values are
 * compiled into callers, so other assemblies need rebuilding after a change.
 */
using System;

namespace seltaRenInterface
{
    public class seltaRenConstant
    {
        // Default Tag
        public const int DefaultTagID = 0;
        public const String DefaultTagLabel = "default";

        // For account
        public const String LocalAccount = "default";
        public const String SourceAccount = "public resource";
    }
}
