using System;
using System.Collections.Generic;
using System.Linq;
using App.Database;

namespace App.Services
{
    public class BarcodeGroupService : IBarcodeGroupService
    {
        private readonly Storage _storage;

        public BarcodeGroupService(Storage storage)
        {
            _storage = storage;
        }

        public IReadOnlyList<int> GetGroupFor(string gtin)
        {
            using var context = _storage.CreateContext();
            var barcode = ToBarcode(gtin);
            // SingleOrDefault throws if two rows share the barcode. An unknown barcode falls back
            // to group 1.
            var groupId = context.BarcodeGroups.SingleOrDefault(it => it.Gtin == barcode)?.GroupId
                       ?? 1;
            return new[] { groupId };
        }

        private string ToBarcode(string gtin)
        {
            // Only 14-character codes are trimmed. All other lengths pass through unchanged, and a
            // null gtin throws.
            if (gtin.Length != 14)
            {
                return gtin;
            }

            // По историческим причинам некоторые штрихкоды 14-ти значные. В эти штрихкоды для стандартизации подставляем
            // 0 в начале, что соответствует GTIN-14. В нашем случае это не нужно.
            // В деталях - могут быть префикс из шести нулей или просто один ведущий ноль. Это надо знать, чтобы понять,
            // как иметь больше одного префикса.
            if (gtin.StartsWith("000000"))
            {
                // For example, "00000012345678" becomes "12345678".
                return gtin.Substring(6);
            }

            // For example, "04601234567890" becomes "4601234567890".
            return gtin.Substring(1);
        }
    }
}
