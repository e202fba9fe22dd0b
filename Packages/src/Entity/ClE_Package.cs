/*
 * Plain data holder for one package row: its id, name and 16-bit type.
 */
using System;

namespace Packages.Entity
{
    public class ClE_Package
    {
        #region Propriedades
        public int Id { get; set; }
        public string Name { get; set; }
        public Int16 Type { get; set; }
        #endregion
    }
}
