using Velletra.Base.Core;
using Velletra.Base.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
	public static class ModelHelpers
	{
        /// <summary>
        /// The first component in list order keeps its name, and later duplicates get a suffix. For
        /// example, three "Door" become "Door", "Door(2)", "Door(3)".
        /// </summary>
        public static void EnforceUniqueNaming(Model model)
        {
            var groups = model.Components.GroupBy(mc => mc.Name);

            foreach(var grp in groups)
            {
                int index = 1;
                foreach(var item in grp)
                {
                    if (index > 1)
                        item.Name = item.Name + "(" + index + ")";

                    index++;
                }
            }


            // Components without a material are skipped, and a material shared by several
            // components is renamed once. Material names are numbered the same way as component
            // names.
            var matGroups = model.Components.Where(mc => mc.Material != null).Select(mc => mc.Material).Distinct<MaterialInfo>(ReferenceEqualityComparer.Instance).GroupBy(m => m.Name);

            foreach (var grp in matGroups)
            {
                int index = 1;
                foreach (var item in grp)
                {
                    if (index > 1)
                        item.Name = item.Name + "(" + index + ")";

                    index++;
                }
            }
        }
	}
}
