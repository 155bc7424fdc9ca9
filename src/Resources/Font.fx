// Blank placeholder for the font effect (techniques 0-4: text, shape, two-colour blend, italic, gray); the art is not shipped.
