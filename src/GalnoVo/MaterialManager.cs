using System;
using UnityEngine;

namespace GalnoVo
{
    /// <summary>
    /// The named 2D physics materials a scene object can use.
    /// </summary>
    public class MaterialManager : LocalSingletonBehaviour<MaterialManager>
    {
        [SerializeField]
        private PhysicsMaterial2D[] materials = new PhysicsMaterial2D[0];

        public string[] MaterialNames
        {
            get { return Array.ConvertAll(materials, material => material.name); }
        }

        /// <summary>
        /// The material of that name, or null.
        /// </summary>
        public PhysicsMaterial2D GetMaterialByName(string materialName)
        {
            return Array.Find(materials, material => material.name == materialName);
        }
    }
}
