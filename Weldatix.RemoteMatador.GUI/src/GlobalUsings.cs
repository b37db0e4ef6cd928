// The kit's palette and image cache are 001's Colors and ImageManager (same members, same program);
// they are taken from Synolin.exe and named here for the GUI namespace.
extern alias synolin;
global using Colors = synolin::Synolin.App.Win.Colors;
global using ImageManager = synolin::Synolin.App.Win.ImageManager;
