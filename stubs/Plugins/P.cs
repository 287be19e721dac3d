namespace EZGUI_ { }
