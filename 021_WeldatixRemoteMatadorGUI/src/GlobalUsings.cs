// The kit's palette and image cache are 001's Colors and ImageManager (same members, same program);
// they are compiled in from 001 and named here for the GUI namespace.
global using Colors = Synolin.App.Win.Colors;
global using ImageManager = Synolin.App.Win.ImageManager;
