/*
 * Contract for a swappable JSON library. It checks whether text fits an array or a dictionary,
 * serializes objects to text, and deserializes text into lists, dictionaries or objects.
 */
using System.Collections.Generic;

namespace PubNubMessaging.Core
{
    public interface IJsonPluggableLibrary
    {
        bool IsArrayCompatible(string jsonString);
		bool IsDictionaryCompatible(string jsonString);
		string SerializeToJsonString(object objectToSerialize);
        List<object> DeserializeToListOfObject (string jsonString);
        object DeserializeToObject(string jsonString);
		Dictionary<string, object> DeserializeToDictionaryOfObject (string jsonString);
    }
}
