// The studio's extension namespace, imported by the Toon Boom data files. The array helpers they
// use are global (CommonCollections), so it holds nothing they need.
namespace Extensions
{
}
