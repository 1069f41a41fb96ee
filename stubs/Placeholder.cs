// placeholder so the stand-in library builds before its folders are written
