using System;
using UnityEngine;
using Object = System.Object;

// A PSMessage class: wraps the payload and add any additional meta data useful to the actual event
namespace PriroVio
{
    public class PSMessage<T> where T:PSPayLoad
    {
        public T PayLoad;
        public PSMessage(string jsonPayLoad)
        {
            PayLoad = (T) Activator.CreateInstance(typeof(T), jsonPayLoad);
        }
    }
}
