// Namespace the hand skeletons import (using) but take nothing from; a namespace declaration makes it exist.
namespace XdeSharedClient { }
