/*
 * Abstract base for shouter bank definitions, whose subclasses provide the list of bank keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    public abstract class ShouterBankDefinition : IShouterBankDefinition
    {

        protected ShouterBankDefinition()
        {

        }

        abstract public List<string> GetKeys();
    }

}
